// Stand-in for the phone shell (Microsoft.Phone.Controls, Microsoft.Phone.Shell, System.Windows.Navigation): pages,
// the frame that navigates between them with its back stack, the application bar and the lifecycle service.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace Microsoft.Phone.Controls
{
    public enum PageOrientation { None = 0, Portrait = 1, Landscape = 2, PortraitUp = 5, PortraitDown = 9, LandscapeLeft = 18, LandscapeRight = 34 }
    public enum SupportedPageOrientation { Portrait = 1, Landscape = 2, PortraitOrLandscape = 3 }

    public class OrientationChangedEventArgs : EventArgs
    {
        public OrientationChangedEventArgs(PageOrientation orientation)
        {
            Orientation = orientation;
        }

        public PageOrientation Orientation { get; }
    }

    public class PhoneApplicationPage : UserControl
    {
        public NavigationService NavigationService { get; internal set; }
        public Shell.ApplicationBar ApplicationBar { get; set; }
        public PageOrientation Orientation { get; set; } = PageOrientation.Portrait;
        public SupportedPageOrientation SupportedOrientations { get; set; } = SupportedPageOrientation.Portrait;

        protected internal virtual void OnNavigatedTo(NavigationEventArgs e) { }
        protected internal virtual void OnNavigatingFrom(NavigatingCancelEventArgs e) { }
        protected internal virtual void OnOrientationChanged(OrientationChangedEventArgs e) { }
        protected internal virtual void OnBackKeyPress(CancelEventArgs e) { }
    }

    /// <summary>Navigates to "/Page.xaml" by creating the class its x:Class names; pages stay alive on the back stack.</summary>
    public class PhoneApplicationFrame : UserControl
    {
        internal static PhoneApplicationFrame Current;
        internal static PageOrientation DeviceOrientation;
        internal readonly List<(Uri Uri, PhoneApplicationPage Page)> BackStack = new List<(Uri, PhoneApplicationPage)>();

        public PhoneApplicationFrame()
        {
            Current = this;
        }

        internal Uri Source { get; private set; }
        internal PhoneApplicationPage Page => Content as PhoneApplicationPage;
        public event EventHandler<NavigationEventArgs> Navigated;
        public event EventHandler<NavigationFailedEventArgs> NavigationFailed;

        public bool Navigate(Uri source)
        {
            Dispatcher.BeginInvoke(() => Show(source, false));
            return true;
        }

        public void GoBack() => Dispatcher.BeginInvoke(() => Show(BackStack[BackStack.Count - 1].Uri, true));

        /// <summary>The page follows the device's orientation where it supports it, and is laid out on the screen.</summary>
        internal void Rotate(PageOrientation orientation)
        {
            DeviceOrientation = orientation;
            var page = Page;
            if (page.Orientation != orientation && ((int)orientation & (int)page.SupportedOrientations) != 0)
            {
                page.Orientation = orientation;
                page.OnOrientationChanged(new OrientationChangedEventArgs(orientation));
            }
            var landscape = ((int)page.Orientation & (int)PageOrientation.Landscape) != 0;
            Layout(landscape ? 800 : 480, landscape ? 480 : 800);
        }

        private void Show(Uri uri, bool back)
        {
            PhoneApplicationPage page;
            try
            {
                page = (back ? BackStack[BackStack.Count - 1].Page : null) ?? (PhoneApplicationPage)Xaml.Create(Application.Current.GetType().Assembly, uri);
            }
            catch (Exception)
            {
                var failed = new NavigationFailedEventArgs();
                Events.Raise(this, nameof(NavigationFailed), failed);
                if (!failed.Handled)
                    throw;
                return;
            }

            // A Cancel set by the page being left is ignored, so navigation always goes ahead. In
            // Silverlight, setting Cancel on a cancelable navigation stops it.
            Page?.OnNavigatingFrom(new NavigatingCancelEventArgs());
            if (back)
                BackStack.RemoveAt(BackStack.Count - 1);
            else if (Page != null)
                BackStack.Add((Source, Page));
            Source = uri;
            Content = page;
            page.NavigationService = new NavigationService(this);
            var navigated = new NavigationEventArgs();
            Events.Raise(this, nameof(Navigated), navigated);
            page.OnNavigatedTo(navigated);
            Rotate(DeviceOrientation);
            Dispatcher.BeginInvoke(() => Events.Raise(page, nameof(Loaded), new RoutedEventArgs()));
        }
    }
}

namespace System.Windows.Navigation
{
    public sealed class NavigationService
    {
        private readonly Microsoft.Phone.Controls.PhoneApplicationFrame _frame;

        internal NavigationService(Microsoft.Phone.Controls.PhoneApplicationFrame frame)
        {
            _frame = frame;
        }

        public bool Navigate(Uri source) => _frame.Navigate(source);

        public void GoBack() => _frame.GoBack();
    }

    public class NavigationEventArgs : EventArgs { }
    public class NavigatingCancelEventArgs : CancelEventArgs { }

    public class NavigationFailedEventArgs : EventArgs
    {
        public bool Handled { get; set; }
    }
}

namespace Microsoft.Phone.Shell
{
    public class ApplicationBar
    {
        public IList Buttons { get; } = new List<object>();
        public IList MenuItems { get; } = new List<object>();
    }

    public class ApplicationBarMenuItem
    {
        public ApplicationBarMenuItem() { }

        public ApplicationBarMenuItem(string text)
        {
            Text = text;
        }

        public string Text { get; set; }
        public bool IsEnabled { get; set; } = true;
        public event EventHandler Click;
    }

    public class ApplicationBarIconButton : ApplicationBarMenuItem
    {
        public Uri IconUri { get; set; }
    }

    public enum IdleDetectionMode { Enabled, Disabled }

    /// <summary>The lifecycle events; State outlives the app's process until the app is launched anew.</summary>
    public class PhoneApplicationService
    {
        internal static readonly Dictionary<string, object> SavedState = new Dictionary<string, object>();

        public PhoneApplicationService()
        {
            Current = this;
        }

        public static PhoneApplicationService Current { get; private set; }
        public IDictionary<string, object> State => SavedState;
        public IdleDetectionMode UserIdleDetectionMode { get; set; }
        public event EventHandler<LaunchingEventArgs> Launching;
        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;
        public event EventHandler<ClosingEventArgs> Closing;
    }

    public class LaunchingEventArgs : EventArgs { }
    public class DeactivatedEventArgs : EventArgs { }
    public class ClosingEventArgs : EventArgs { }

    public class ActivatedEventArgs : EventArgs
    {
        public bool IsApplicationInstancePreserved { get; internal set; }
    }
}
