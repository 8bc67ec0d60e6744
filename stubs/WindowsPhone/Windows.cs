// Stand-in for the Silverlight core of the phone (System.Windows): the application, dependency values, elements with
// their layout, the UI thread's dispatcher and the message box. Not the real runtime: just enough for the app to run.
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using WindowsPhone;

namespace System.Windows
{
    public class Application
    {
        public Application()
        {
            Current = this;
        }

        public static Application Current { get; private set; }
        public UIElement RootVisual { get; set; }
        public List<object> ApplicationLifetimeObjects { get; } = new List<object>();
        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        public static void LoadComponent(object component, Uri resourceLocator)
        {
            Xaml.Load(component, resourceLocator);
        }
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public bool Handled { get; set; }
    }

    public sealed class DependencyProperty
    {
        internal DependencyProperty(Type propertyType)
        {
            PropertyType = propertyType;
        }

        internal Type PropertyType { get; }
    }

    /// <summary>A value table for the attached properties; plain properties are CLR properties here.</summary>
    public class DependencyObject
    {
        private readonly Dictionary<DependencyProperty, object> _values = new Dictionary<DependencyProperty, object>();

        public Dispatcher Dispatcher => Dispatcher.UI;

        /// <summary>
        /// A property that was never set gives null here, where Silverlight gives the default value
        /// from the property's metadata.
        /// </summary>
        public object GetValue(DependencyProperty property) => _values.TryGetValue(property, out var value) ? value : null;

        public void SetValue(DependencyProperty property, object value) => _values[property] = value;
    }

    public enum Visibility { Visible, Collapsed }
    public enum HorizontalAlignment { Left, Center, Right, Stretch }
    public enum VerticalAlignment { Top, Center, Bottom, Stretch }

    public class UIElement : DependencyObject
    {
        public Visibility Visibility { get; set; }
        public Transform RenderTransform { get; set; }
        public Geometry Clip { get; set; }
        public event EventHandler<MouseButtonEventArgs> MouseLeftButtonUp;
    }

    public class FrameworkElement : UIElement
    {
        internal Dictionary<string, object> NameScope;

        public string Name { get; set; }
        public double Width { get; set; } = double.NaN;
        public double Height { get; set; } = double.NaN;
        public double ActualWidth { get; private set; }
        public double ActualHeight { get; private set; }
        /// <summary>
        /// A plain list with no keys, unlike Silverlight's ResourceDictionary.
        /// </summary>
        public List<object> Resources { get; } = new List<object>();
        public event EventHandler<SizeChangedEventArgs> SizeChanged;
        public event EventHandler<RoutedEventArgs> Loaded;

        internal virtual IEnumerable<FrameworkElement> Parts => Array.Empty<FrameworkElement>();

        /// <summary>
        /// Only the element whose XAML was loaded gets a name table, so this gives null on any
        /// other element, where Silverlight searches the namescope the element belongs to.
        /// </summary>
        public object FindName(string name) => NameScope != null && NameScope.TryGetValue(name, out var found) ? found : null;

        /// <summary>An element without its own Width or Height gets its parent's.</summary>
        internal void Layout(double width, double height)
        {
            width = double.IsNaN(Width) ? width : Width;
            height = double.IsNaN(Height) ? height : Height;
            var changed = width != ActualWidth || height != ActualHeight;
            ActualWidth = width;
            ActualHeight = height;
            if (changed)
                Events.Raise(this, nameof(SizeChanged), new SizeChangedEventArgs());
            foreach (var part in Parts)
                part.Layout(width, height);
        }
    }

    public struct Size
    {
        public Size(double width, double height)
        {
            Width = width;
            Height = height;
        }

        public double Width { get; set; }
        public double Height { get; set; }
    }

    public struct Rect
    {
        public Rect(double x, double y, double width, double height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
    }

    public class RoutedEventArgs : EventArgs { }
    public class SizeChangedEventArgs : RoutedEventArgs { }

    public class RoutedPropertyChangedEventArgs<T> : RoutedEventArgs { }

    public enum MessageBoxButton { OK, OKCancel }
    public enum MessageBoxResult { None, OK, Cancel }

    /// <summary>Prints caption and text on the host's screen and answers OK.</summary>
    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            Phone.Print("[message box] " + caption + ": " + messageBoxText + " [OK]");
            // Answers OK at once without waiting, unlike the phone, which blocks until the user
            // closes the box and returns OK or Cancel.
            return MessageBoxResult.OK;
        }
    }

    internal static class Events
    {
        /// <summary>Raises a field-like event of the source (a Type for a static event); false when it has none.</summary>
        internal static bool Raise(object source, string name, EventArgs args)
        {
            var instance = source is Type ? null : source;
            for (var type = source as Type ?? source.GetType(); type != null; type = type.BaseType)
            {
                var field = type.GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (field == null)
                    continue;
                try
                {
                    (field.GetValue(instance) as Delegate)?.DynamicInvoke(instance, args);
                }
                catch (TargetInvocationException e)
                {
                    ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
                return true;
            }
            return false;
        }
    }
}

namespace System.Windows.Threading
{
    /// <summary>The one UI thread: BeginInvoke queues, the thread runs the queue in order.</summary>
    public class Dispatcher
    {
        internal static Dispatcher UI;

        private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        private readonly CancellationTokenSource _stop = new CancellationTokenSource();
        internal Dispatcher()
        {
            new Thread(Run) { IsBackground = true, Name = "UI" }.Start();
        }

        internal CancellationToken Stopped => _stop.Token;

        /// <summary>
        /// Returns nothing here, where Silverlight's BeginInvoke returns a DispatcherOperation.
        /// </summary>
        public void BeginInvoke(Action action) => _queue.Add(action);

        /// <summary>Runs the action on the UI thread and waits for it.</summary>
        internal void Invoke(Action action)
        {
            var done = new ManualResetEventSlim();
            BeginInvoke(() =>
            {
                try { action(); }
                finally { done.Set(); }
            });
            WaitHandle.WaitAny(new[] { done.WaitHandle, Stopped.WaitHandle });
        }

        /// <summary>Waits until everything queued so far, and what that queued, has run.</summary>
        internal void Idle()
        {
            var empty = false;
            while (!empty && !Stopped.IsCancellationRequested)
                Invoke(() => empty = _queue.Count == 0);
        }

        internal void Stop() => _stop.Cancel();

        private void Run()
        {
            try
            {
                foreach (var action in _queue.GetConsumingEnumerable(Stopped))
                {
                    try { action(); }
                    catch (Exception e) { Phone.Unhandled(e); }
                }
            }
            catch (OperationCanceledException) { }
        }
    }
}
