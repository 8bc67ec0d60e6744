// Small working replacement of the phone toolkit controls the app uses (Microsoft.Phone.Controls): ListPicker,
// ToggleSwitch, the gesture listener and TransitionFrame.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Microsoft.Phone.Controls
{
    /// <summary>
    /// An empty subclass, so no page transitions play here, where the toolkit's TransitionFrame
    /// animates them.
    /// </summary>
    public class TransitionFrame : PhoneApplicationFrame { }

    public class ListPicker : Control
    {
        private object _selected;

        public object Header { get; set; }
        public List<object> Items { get; } = new List<object>();
        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        /// <summary>The first item until another is chosen; only one of the items can be chosen.</summary>
        public object SelectedItem
        {
            get => _selected ?? Items.FirstOrDefault();
            set
            {
                if (!Items.Contains(value) || Equals(value, SelectedItem))
                    return;
                _selected = value;
                Events.Raise(this, nameof(SelectionChanged), new SelectionChangedEventArgs());
            }
        }
    }

    public class ToggleSwitch : Control
    {
        private bool? _checked = false;

        public object Header { get; set; }
        public event EventHandler<RoutedEventArgs> Checked;
        public event EventHandler<RoutedEventArgs> Unchecked;

        public bool? IsChecked
        {
            get => _checked;
            set
            {
                if (value == _checked)
                    return;
                _checked = value;
                // A null value raises Unchecked here, where the toolkit's ToggleSwitch raises
                // Indeterminate for it.
                Events.Raise(this, value == true ? nameof(Checked) : nameof(Unchecked), new RoutedEventArgs());
            }
        }
    }

    public static class GestureService
    {
        public static readonly DependencyProperty GestureListenerProperty = new DependencyProperty(typeof(GestureListener));
    }

    public class GestureListener : DependencyObject
    {
        public event EventHandler<GestureEventArgs> DoubleTap;
        public event EventHandler<DragDeltaGestureEventArgs> DragDelta;
        public event EventHandler<PinchStartedGestureEventArgs> PinchStarted;
        public event EventHandler<PinchGestureEventArgs> PinchDelta;
        public event EventHandler<FlickGestureEventArgs> Flick;
    }

    public class GestureEventArgs : EventArgs { }

    public class DragDeltaGestureEventArgs : GestureEventArgs
    {
        public double HorizontalChange { get; internal set; }
        public double VerticalChange { get; internal set; }
    }

    public class PinchStartedGestureEventArgs : GestureEventArgs { }

    public class PinchGestureEventArgs : GestureEventArgs
    {
        public double DistanceRatio { get; internal set; }
    }

    public class FlickGestureEventArgs : GestureEventArgs
    {
        public double HorizontalVelocity { get; internal set; }
        public double VerticalVelocity { get; internal set; }
    }
}
