// The phone host's side of the stand-in, used by stubs/PhoneHost and by the tests: starts the app, delivers input to
// what is on screen, plays the app's lifecycle and prints the screen.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using System.Windows.Threading;
using System.Xml.Linq;
using Microsoft.Devices;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Telerik.Windows.Controls;

namespace WindowsPhone
{
    public static class Phone
    {
        private static readonly object PrintLock = new object();
        private static Assembly _app;

        public static TextWriter Out { get; set; } = Console.Out;
        public static bool Running => Dispatcher.UI != null && !Dispatcher.UI.Stopped.IsCancellationRequested;
        public static PhoneApplicationPage Page => PhoneApplicationFrame.Current?.Page;
        private static PhoneApplicationFrame Frame => PhoneApplicationFrame.Current;

        public static void Print(string text)
        {
            lock (PrintLock)
                Out.WriteLine(text);
        }

        /// <summary>Launches the app held in landscape: creates App.xaml's class, raises Launching, opens the manifest's start page.</summary>
        public static void Start(Assembly app)
        {
            Dispatcher.UI?.Stop();
            Dispatcher.UI = new Dispatcher();
            PhoneApplicationService.SavedState.Clear();
            IsolatedStorageSettings.Reload();
            RadMessageBox.OpenButtons = null;
            PhoneApplicationFrame.DeviceOrientation = PageOrientation.LandscapeLeft;
            Run(() =>
            {
                Launch(app);
                Events.Raise(PhoneApplicationService.Current, "Launching", new LaunchingEventArgs());
                var manifest = XDocument.Load(Path.Combine(Path.GetDirectoryName(app.Location), "Properties", "WMAppManifest.xml"));
                Frame.Navigate(new Uri("/" + manifest.Descendants("DefaultTask").First().Attribute("NavigationPage").Value, UriKind.Relative));
            });
        }

        public static void WaitForEnd() => Dispatcher.UI.Stopped.WaitHandle.WaitOne();

        /// <summary>Runs one of the host's commands; the app's work runs on the UI thread and is waited for.</summary>
        public static void Command(string line)
        {
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || !Running)
                return;
            Action action;
            try
            {
                var rest = string.Join(" ", words.Skip(1));
                action = words[0] switch
                {
                    "show" => Show,
                    "tap" => () => Tap(rest),
                    "set" => () => Set(words[1], string.Join(" ", words.Skip(2))),
                    "shutter" => Shutter(words[1]),
                    "back" => Back,
                    "rotate" => Rotate(Enum.Parse<PageOrientation>(words[1])),
                    "gesture" => Gesture(words[1], words.Skip(2).Select(w => double.Parse(w, CultureInfo.InvariantCulture)).ToArray()),
                    "deactivate" => Deactivate,
                    "activate" => Activate,
                    "tombstone" => Tombstone,
                    "wait" => Wait(double.Parse(words[1], CultureInfo.InvariantCulture)),
                    "shot" => Shot(words[1]),
                    _ => throw new FormatException(),
                };
            }
            catch (Exception)
            {
                Print("commands: show | tap TEXT|NAME | set NAME VALUE | shutter half|full|release | back | rotate ORIENTATION"
                    + " | gesture doubletap|drag DX DY|pinch RATIO|flick VX VY | deactivate | activate | tombstone | wait SECONDS | shot FILE");
                return;
            }
            if (action != null)
                Run(action);
        }

        internal static void Unhandled(Exception exception)
        {
            var args = new ApplicationUnhandledExceptionEventArgs();
            Events.Raise(Application.Current, "UnhandledException", args);
            if (!args.Handled)
                End("[phone] the app ended: " + exception.GetType().Name + ": " + exception.Message);
        }

        private static void Run(Action action)
        {
            Dispatcher.UI.Invoke(action);
            Dispatcher.UI.Idle();
        }

        private static void End(string why)
        {
            Print(why);
            Dispatcher.UI.Stop();
        }

        private static void Launch(Assembly app)
        {
            _app = app;
            Xaml.Create(app, new Uri("/App.xaml", UriKind.Relative));
        }

        private static IEnumerable<FrameworkElement> All(FrameworkElement element) => new[] { element }.Concat(element.Parts.SelectMany(All));

        private static FrameworkElement Find(string name) => All(Page).FirstOrDefault(e => e.Name == name);

        private static void Show()
        {
            Print(Page.GetType().Name + " (" + Page.Orientation + ")");
            foreach (var element in All(Page).Where(e => e.Name != null))
                Print("  " + element.Name + ": " + element.Visibility + Describe(element));
            var bar = Page.ApplicationBar;
            if (bar != null)
                Print("  app bar: " + string.Join(", ", bar.Buttons.Cast<ApplicationBarMenuItem>().Select(Describe))
                    + " | menu: " + string.Join(", ", bar.MenuItems.Cast<ApplicationBarMenuItem>().Select(Describe)));
            if (RadMessageBox.OpenButtons != null)
                Print("  message box: [" + string.Join("] [", RadMessageBox.OpenButtons) + "]");
        }

        private static string Describe(ApplicationBarMenuItem item) => item.Text + (item.IsEnabled ? "" : " (disabled)");

        private static string Describe(FrameworkElement element) => element switch
        {
            TextBlock text => " \"" + text.Text + "\"",
            RangeBase range => " value " + range.Value.ToString("0.##", CultureInfo.InvariantCulture),
            ListPicker picker => " selected " + picker.SelectedItem,
            ToggleSwitch toggle => toggle.IsChecked == true ? " on" : " off",
            Canvas canvas => " " + canvas.ActualWidth + "x" + canvas.ActualHeight,
            Image { Source: WriteableBitmap bitmap, RenderTransform: CompositeTransform transform } => string.Format(CultureInfo.InvariantCulture,
                " {0}x{1} scale {2:0.####} translate {3:0.#},{4:0.#}", bitmap.PixelWidth, bitmap.PixelHeight, transform.ScaleX, transform.TranslateX, transform.TranslateY),
            _ => "",
        };

        /// <summary>A button of the open message box, an app bar button or menu item by its text, or a named element.</summary>
        private static void Tap(string target)
        {
            var index = Array.IndexOf(RadMessageBox.OpenButtons ?? Array.Empty<object>(), target);
            var bar = Page.ApplicationBar;
            var item = bar?.Buttons.Cast<ApplicationBarMenuItem>().Concat(bar.MenuItems.Cast<ApplicationBarMenuItem>()).FirstOrDefault(i => i.Text == target);
            var element = Find(target);
            if (index >= 0)
                RadMessageBox.Close(index);
            else if (item != null && item.IsEnabled)
                Events.Raise(item, "Click", EventArgs.Empty);
            else if (item != null)
                Print("[phone] " + target + " is disabled");
            else if (element == null || !Events.Raise(element, "Click", new RoutedEventArgs()) && !Events.Raise(element, "MouseLeftButtonUp", new MouseButtonEventArgs()))
                Print("[phone] nothing to tap named " + target);
        }

        private static void Set(string name, string value)
        {
            switch (Find(name))
            {
                case RangeBase range:
                    range.Value = double.Parse(value, CultureInfo.InvariantCulture);
                    break;
                case ListPicker picker:
                    picker.SelectedItem = picker.Items.FirstOrDefault(i => Equals(i, value)) ?? picker.SelectedItem;
                    break;
                case ToggleSwitch toggle:
                    toggle.IsChecked = value == "on";
                    break;
                default:
                    Print("[phone] nothing to set named " + name);
                    break;
            }
        }

        private static Action Shutter(string key) => () => Events.Raise(typeof(CameraButtons),
            key == "half" ? "ShutterKeyHalfPressed" : key == "full" ? "ShutterKeyPressed" : key == "release" ? "ShutterKeyReleased" : throw new FormatException(),
            EventArgs.Empty);

        private static Action Rotate(PageOrientation orientation) => () => Frame.Rotate(orientation);

        private static Action Gesture(string kind, double[] values)
        {
            (string Name, GestureEventArgs Args) gesture = kind switch
            {
                "doubletap" => ("DoubleTap", new GestureEventArgs()),
                "drag" => ("DragDelta", new DragDeltaGestureEventArgs { HorizontalChange = values[0], VerticalChange = values[1] }),
                "pinch" => ("PinchDelta", new PinchGestureEventArgs { DistanceRatio = values[0] }),
                "flick" => ("Flick", new FlickGestureEventArgs { HorizontalVelocity = values[0], VerticalVelocity = values[1] }),
                _ => throw new FormatException(),
            };
            return () =>
            {
                var listener = All(Page).Select(e => e.GetValue(GestureService.GestureListenerProperty)).OfType<GestureListener>().FirstOrDefault();
                if (listener == null)
                {
                    Print("[phone] nothing on screen listens to gestures");
                    return;
                }
                if (gesture.Args is PinchGestureEventArgs)
                    Events.Raise(listener, "PinchStarted", new PinchStartedGestureEventArgs());
                Events.Raise(listener, gesture.Name, gesture.Args);
            };
        }

        private static Action Wait(double seconds)
        {
            Thread.Sleep(TimeSpan.FromSeconds(seconds));
            return () => { };
        }

        private static Action Shot(string file) => () =>
        {
            var bitmap = All(Page).OfType<Image>().Select(i => i.Source).OfType<WriteableBitmap>().FirstOrDefault();
            if (bitmap == null)
            {
                Print("[phone] no picture on screen");
                return;
            }
            using (var stream = File.Create(file))
                bitmap.WriteJpeg(stream);
            Print("[phone] wrote " + file + " (" + bitmap.PixelWidth + "x" + bitmap.PixelHeight + ")");
        };

        private static void Back()
        {
            if (RadMessageBox.OpenButtons != null)
            {
                RadMessageBox.Close(-1);
                return;
            }
            var args = new CancelEventArgs();
            Page.OnBackKeyPress(args);
            if (args.Cancel)
                return;
            if (Frame.BackStack.Count > 0)
            {
                Frame.GoBack();
                return;
            }
            Events.Raise(PhoneApplicationService.Current, "Closing", new ClosingEventArgs());
            End("[phone] the app closed");
        }

        private static void Deactivate()
        {
            Page.OnNavigatingFrom(new NavigatingCancelEventArgs());
            Events.Raise(PhoneApplicationService.Current, "Deactivated", new DeactivatedEventArgs());
            Print("[phone] the app is deactivated");
        }

        private static void Activate()
        {
            Events.Raise(PhoneApplicationService.Current, "Activated", new ActivatedEventArgs { IsApplicationInstancePreserved = true });
            Page.OnNavigatedTo(new NavigationEventArgs());
            Print("[phone] the app is activated, its instance kept");
        }

        /// <summary>Deactivates the app and drops its process: the app is loaded afresh, so its statics are lost, while
        /// State and isolated storage stay; then Activated, and the page that was showing comes back with its back stack.</summary>
        private static void Tombstone()
        {
            Deactivate();
            var backStack = Frame.BackStack.Select(e => e.Uri).ToList();
            var current = Frame.Source;
            Launch(new AssemblyLoadContext("tombstoned", true).LoadFromAssemblyPath(_app.Location));
            Events.Raise(PhoneApplicationService.Current, "Activated", new ActivatedEventArgs { IsApplicationInstancePreserved = false });
            Frame.BackStack.AddRange(backStack.Select(uri => (uri, (PhoneApplicationPage)null)));
            Frame.Navigate(current);
            Print("[phone] the app is activated after tombstoning");
        }
    }
}
