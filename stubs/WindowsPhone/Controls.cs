// Stand-in for the Silverlight controls, brushes, transforms and storyboards the app's XAML uses
// (System.Windows.Controls, System.Windows.Media, System.Windows.Media.Animation, System.Windows.Input).
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media;
using Microsoft.Devices;

namespace System.Windows.Controls
{
    public class Control : FrameworkElement { }

    public class UserControl : Control
    {
        public UIElement Content { get; set; }

        internal override IEnumerable<FrameworkElement> Parts => Content is FrameworkElement content ? new[] { content } : base.Parts;
    }

    public class Panel : FrameworkElement
    {
        public List<UIElement> Children { get; } = new List<UIElement>();
        public Brush Background { get; set; }

        internal override IEnumerable<FrameworkElement> Parts => Children.OfType<FrameworkElement>();
    }

    public class Grid : Panel { }
    public class StackPanel : Panel { }

    public class Canvas : Panel
    {
        public static readonly DependencyProperty LeftProperty = new DependencyProperty(typeof(double));
        public static readonly DependencyProperty TopProperty = new DependencyProperty(typeof(double));
    }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; } = "";
    }

    public class Image : FrameworkElement
    {
        public ImageSource Source { get; set; }
    }

    public class HyperlinkButton : Control
    {
        public object Content { get; set; }
        public event EventHandler<RoutedEventArgs> Click;
    }

    public class RangeBase : Control
    {
        private double _value;

        public double Minimum { get; set; }
        public double Maximum { get; set; } = 1;
        public event EventHandler<RoutedPropertyChangedEventArgs<double>> ValueChanged;

        public double Value
        {
            get => _value;
            set
            {
                // Value is stored exactly as given and is never coerced into the Minimum to
                // Maximum range, unlike Silverlight's RangeBase, which keeps Value within that
                // range.
                if (value == _value)
                    return;
                _value = value;
                Events.Raise(this, nameof(ValueChanged), new RoutedPropertyChangedEventArgs<double>());
            }
        }
    }

    public class ProgressBar : RangeBase { }
    public class Slider : RangeBase { }
    public class SelectionChangedEventArgs : RoutedEventArgs { }
}

namespace System.Windows.Input
{
    public class MouseButtonEventArgs : RoutedEventArgs { }
}

namespace System.Windows.Media
{
    public struct Color
    {
        public byte A, R, G, B;

        public static Color FromArgb(byte a, byte r, byte g, byte b) => new Color { A = a, R = r, G = g, B = b };
    }

    public static class Colors
    {
        public static Color Black => Color.FromArgb(255, 0, 0, 0);
    }

    public class Brush : DependencyObject
    {
        public Transform RelativeTransform { get; set; }
    }

    /// <summary>Shows the camera's preview; a camera becomes ready once it is a brush's source.</summary>
    public class VideoBrush : Brush
    {
        public void SetSource(Camera camera) => camera.Start();
    }

    public class Transform : DependencyObject { }

    public class CompositeTransform : Transform
    {
        public double ScaleX { get; set; } = 1;
        public double ScaleY { get; set; } = 1;
        public double CenterX { get; set; }
        public double CenterY { get; set; }
        public double TranslateX { get; set; }
        public double TranslateY { get; set; }
        public double Rotation { get; set; }
    }

    public class Geometry : DependencyObject { }

    public class RectangleGeometry : Geometry
    {
        public Rect Rect { get; set; }
    }

    public class ImageSource : DependencyObject { }
}

namespace System.Windows.Media.Animation
{
    public class Timeline : DependencyObject { }

    public abstract class KeyFrameAnimation : Timeline
    {
        public List<KeyFrame> KeyFrames { get; } = new List<KeyFrame>();
    }

    public class ObjectAnimationUsingKeyFrames : KeyFrameAnimation { }
    public class DoubleAnimationUsingKeyFrames : KeyFrameAnimation { }

    public abstract class KeyFrame : DependencyObject
    {
        public TimeSpan KeyTime { get; set; }
        public object Value { get; set; }
    }

    public class DiscreteObjectKeyFrame : KeyFrame { }
    public class DiscreteDoubleKeyFrame : KeyFrame { }

    /// <summary>Sets each key frame's value on its target at its key time: time 0 at once, later ones through the dispatcher.</summary>
    public class Storyboard : Timeline
    {
        public static readonly DependencyProperty TargetNameProperty = new DependencyProperty(typeof(string));
        public static readonly DependencyProperty TargetPropertyProperty = new DependencyProperty(typeof(string));

        internal FrameworkElement Scope;
        private int _run;

        public List<Timeline> Children { get; } = new List<Timeline>();

        public void Begin()
        {
            // Each key frame writes its value straight onto the property. Stop only drops frames
            // still pending, so values already set remain, whereas Silverlight's Storyboard.Stop
            // returns animated properties to their base values.
            var run = ++_run;
            var dispatcher = Dispatcher;
            foreach (var animation in Children.OfType<KeyFrameAnimation>())
            {
                var target = Scope.FindName((string)animation.GetValue(TargetNameProperty));
                var property = target.GetType().GetProperty((string)animation.GetValue(TargetPropertyProperty));
                foreach (var frame in animation.KeyFrames)
                {
                    var value = Xaml.ConvertTo(frame.Value, property.PropertyType);
                    Action set = () =>
                    {
                        if (run == _run)
                            property.SetValue(target, value);
                    };
                    if (frame.KeyTime <= TimeSpan.Zero)
                        set();
                    else
                        Task.Delay(frame.KeyTime).ContinueWith(_ => dispatcher.BeginInvoke(set));
                }
            }
        }

        /// <summary>Drops the key frames still pending.</summary>
        public void Stop() => _run++;
    }
}
