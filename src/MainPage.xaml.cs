/*
 * Runs the camera page of a collage app: a shutter key or the camera button starts a timed series
 * of 4 or 8 preview captures, which are composed into one framed grid and handed to ViewPage
 * through App.WriteableBitmap. Control passes from the UI thread to a thread-pool loop (Process),
 * which sleeps out a countdown, posts progress back through the dispatcher and grabs preview
 * buffers. A BackgroundWorker then posts the composition to the UI thread, and its completion
 * handler re-enables the application bar and navigates. _inProgress blocks a second series until
 * the first completes. The page also handles first-run help, the trial menu item and preview
 * orientation.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.IsolatedStorage;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Navigation;
using Microsoft.Devices;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Marketplace;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using QuadCamera.Utilities;
using System.Windows.Media.Imaging;

namespace QuadCamera
{
    public partial class MainPage : PhoneApplicationPage
    {
        /// <summary>
        /// Serves as the border width in pixels around and between collage cells, and also as the
        /// sleep interval in milliseconds for the polling waits.
        /// </summary>
        private const int FrameLength = 10;

        /// <summary>
        /// Lets ShowHelp and HideHelp skip repeated calls and lets the Back key close help instead
        /// of leaving the page.
        /// </summary>
        private bool _helpVisible;

        private PhotoCamera _camera;
        private List<Preview> _previews;

        /// <summary>
        /// Set in StartProcess and cleared only in the completion handler, so shutter presses
        /// during a series are ignored.
        /// </summary>
        private bool _inProgress;
        private BackgroundWorker _bwProcessing;
        /// <summary>
        /// Set by the capture loop before the final progress report of a frame and cleared on the
        /// UI thread by a ReportProgress callback; the loop waits on it before grabbing the frame.
        /// </summary>
        private bool _processProgressLock;
        private SoundEffect _shutterSound;

        public MainPage()
        {
            InitializeComponent();

            // DoWork and RunWorkerCompleted are wired once here, so every series reuses the same
            // worker.
            _bwProcessing = new BackgroundWorker();
            _bwProcessing.DoWork += _bwProcessing_DoWork;
            _bwProcessing.RunWorkerCompleted += _bwProcessing_RunWorkerCompleted;

            // Only the presence of the "Help" key is checked and its value is never read, so help
            // appears automatically on the first launch only.
            if (!IsolatedStorageSettings.ApplicationSettings.Contains("Help"))
            {
                ShowHelp();
                IsolatedStorageSettings.ApplicationSettings["Help"] = true;
            }
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            try
            {
                // The shutter sound is optional. If loading fails, _shutterSound stays null and
                // playback later swallows the resulting exception.
                // It is loaded once per page, and the stream is closed once it is read.
                if (_shutterSound == null)
                    using (var stream = TitleContainer.OpenStream("Content/Shutter.wav"))
                        _shutterSound = SoundEffect.FromStream(stream);
                FrameworkDispatcher.Update();
            }
            catch { }

            if (Camera.IsCameraTypeSupported(CameraType.Primary))
            {
                // A new camera is created on each arrival because OnNavigatingFrom disposes it;
                // the handlers attached here are detached there, so they don't pile up across
                // visits.
                _camera = new PhotoCamera(CameraType.Primary);
                _camera.Initialized += _camera_Initialized;

                CameraButtons.ShutterKeyHalfPressed += CameraButtons_ShutterKeyHalfPressed;
                CameraButtons.ShutterKeyPressed += CameraButtons_ShutterKeyPressed;
                CameraButtons.ShutterKeyReleased += CameraButtons_ShutterKeyReleased;

                VideoBrush.SetSource(_camera);
            }
            else
            {
                Dispatcher.BeginInvoke(() => MessageBox.Show("A camera is not available on this device.", "Quad Camera", MessageBoxButton.OK));
            }

            // A count of 1 means only About is present, so a trial adds Buy at index 1 to match
            // ApplicationBarMenuItemIndex.Buy, while a full license with two items removes it. The
            // count checks keep repeated visits from adding the item twice.
            bool isTrial = new LicenseInformation().IsTrial();
            if (isTrial && ApplicationBar.MenuItems.Count == 1)
            {
                var buyMenu = new ApplicationBarMenuItem("buy / unlock save");
                buyMenu.Click += BuyMenu_Click;
                ApplicationBar.MenuItems.Add(buyMenu);
            }
            else if (!isTrial && ApplicationBar.MenuItems.Count == 2)
            {
                ApplicationBar.MenuItems.RemoveAt(1);
            }

            base.OnNavigatedTo(e);
        }

        protected override void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
            if (_camera != null)
            {
                _camera.Dispose();
                _camera.Initialized -= _camera_Initialized;

                CameraButtons.ShutterKeyHalfPressed -= CameraButtons_ShutterKeyHalfPressed;
                CameraButtons.ShutterKeyPressed -= CameraButtons_ShutterKeyPressed;
                CameraButtons.ShutterKeyReleased -= CameraButtons_ShutterKeyReleased;
            }

            base.OnNavigatingFrom(e);
        }

        /// <summary>
        /// The canvas is 640x480 in landscape and 480x640 in portrait. The preview brush turns 180
        /// degrees for LandscapeRight and 90 for PortraitUp, the same rotations DoWork applies to
        /// captured frames. Without a camera, nothing changes.
        /// </summary>
        protected override void OnOrientationChanged(OrientationChangedEventArgs e)
        {
            if (_camera != null)
            {
                switch (e.Orientation)
                {
                    case PageOrientation.Landscape:
                    case PageOrientation.LandscapeLeft:
                        Canvas.Width = 640;
                        Canvas.Height = 480;
                        VideoBrushTransform.Rotation = 0;
                        break;
                    case PageOrientation.LandscapeRight:
                        Canvas.Width = 640;
                        Canvas.Height = 480;
                        VideoBrushTransform.Rotation = 180;
                        break;
                    case PageOrientation.Portrait:
                        Canvas.Width = 480;
                        Canvas.Height = 640;
                        VideoBrushTransform.Rotation = 0;
                        break;
                    case PageOrientation.PortraitDown:
                        Canvas.Width = 480;
                        Canvas.Height = 640;
                        VideoBrushTransform.Rotation = 0;
                        break;
                    case PageOrientation.PortraitUp:
                        Canvas.Width = 480;
                        Canvas.Height = 640;
                        VideoBrushTransform.Rotation = 90;
                        break;
                }
            }

            base.OnOrientationChanged(e);
        }

        protected override void OnBackKeyPress(CancelEventArgs e)
        {
            // While help is shown, Back only closes it and cancels the navigation.
            if (_helpVisible)
            {
                HideHelp();
                e.Cancel = true;
            }
            else
            {
                base.OnBackKeyPress(e);
            }
        }

        /// <summary>
        /// The event may arrive off the UI thread, so UI work is posted to the dispatcher. The
        /// camera button is enabled only on success, and a rejected flash mode is ignored.
        /// </summary>
        private void _camera_Initialized(object sender, CameraOperationCompletedEventArgs e)
        {
            if (e.Succeeded)
            {
                Dispatcher.BeginInvoke(() =>
                                           {
                                               try { _camera.FlashMode = FlashMode.Auto; }
                                               catch { }
                                               GetApplicationBarIconButton(ApplicationBarIconButtonIndex.Camera).IsEnabled = true;
                                           });
            }
            else
            {
                Dispatcher.BeginInvoke(() => MessageBox.Show("A camera failed to initialize.", "Quad Camera", MessageBoxButton.OK));
            }
        }

        /// <summary>
        /// Runs on the UI thread from the shutter key or the camera button; the guard makes a press
        /// during a running series do nothing.
        /// </summary>
        private void StartProcess()
        {
            if (_inProgress)
                return;

            _inProgress = true;
            HideHelp();

            GetApplicationBarIconButton(ApplicationBarIconButtonIndex.Camera).IsEnabled = false;
            GetApplicationBarIconButton(ApplicationBarIconButtonIndex.Settings).IsEnabled = false;
            GetApplicationBarIconButton(ApplicationBarIconButtonIndex.Help).IsEnabled = false;
            GetApplicationBarMenuItem(ApplicationBarMenuItemIndex.About).IsEnabled = false;
            // Buy is present only in trial mode, and the getter returns null otherwise.
            if (GetApplicationBarMenuItem(ApplicationBarMenuItemIndex.Buy) != null)
                GetApplicationBarMenuItem(ApplicationBarMenuItemIndex.Buy).IsEnabled = false;

            // A fresh list per series keeps frames from an earlier run out of the new collage.
            _previews = new List<Preview>();

            ProgressBar.Visibility = Visibility.Visible;

            // The countdown sleeps, so it runs on the thread pool to keep the UI responsive.
            ThreadPool.QueueUserWorkItem(Process);
        }

        private void Process(object state)
        {
            // Timer is in seconds, and the countdown advances in 50 ms steps: a Timer of 3 gives
            // 3000 ms and 60 steps, each raising the bar by 100/60 percent. A zero timer gives
            // zero steps, so the frames are taken back to back.
            double frameDuration = SettingsHelper.Timer * 1000;
            // "4x2" needs 8 frames, and every other layout takes 4.
            int frames = SettingsHelper.Layout == "4x2" ? 8 : 4;
            int steps = (int)(frameDuration / 50);

            for (int i = 0; i < frames; i++)
            {
                // Resets the bar to zero at the start of each frame's countdown.
                ReportProgress(0);
                for (int j = 0; j < steps; j++)
                {
                    Thread.Sleep(50);
                    // The flag is raised before the last report is queued, so that report's
                    // callback is what lowers it.
                    if (j == steps - 1)
                        _processProgressLock = true;
                    ReportProgress((j + 1) / (double)steps * 100);
                }
                // Holds the capture until a queued progress callback has run on the UI thread and
                // cleared the flag.
                while (_processProgressLock)
                    Thread.Sleep(FrameLength);

                // A failure here skips only this frame; DoWork later finds too few frames and
                // reports an error.
                try
                {
                    // Holds one ARGB int per preview pixel; a 640x480 preview needs 307200 ints.
                    int[] data = new int[(int)_camera.PreviewResolution.Width * (int)_camera.PreviewResolution.Height];
                    _camera.GetPreviewBufferArgb32(data);

                    try
                    {
                        if (SettingsHelper.ShutterSound)
                            _shutterSound.Play();
                    }
                    catch { }

                    // The frame is added on the UI thread, where the page's current Orientation is
                    // also read. This post is queued before the final one below, so every captured
                    // frame is in the list when the worker starts.
                    Dispatcher.BeginInvoke(() =>
                                               {
                                                   _previews.Add(new Preview
                                                                     {
                                                                         Data = data,
                                                                         Size = _camera.PreviewResolution,
                                                                         Orientation = Orientation
                                                                     });
                                               });
                }
                catch { }
            }

            // Runs after all the Preview adds queued above. It hides the bar, starts the
            // processing animation and hands off to the worker.
            Dispatcher.BeginInvoke(() =>
                                       {
                                           Thread.Sleep(FrameLength);
                                           ProgressBar.Visibility = Visibility.Collapsed;
                                           ProcessingInStoryboard.Begin();
                                           _bwProcessing.RunWorkerAsync();
                                       });
        }

        /// <summary>
        /// Posts the bar value to the UI thread and clears _processProgressLock there, which
        /// releases the wait in Process.
        /// </summary>
        private void ReportProgress(double percentage)
        {
            Dispatcher.BeginInvoke(() =>
                                       {
                                           ProgressBar.Value = percentage;
                                           _processProgressLock = false;
                                       });
        }

        /// <summary>
        /// Runs on the worker thread but only works out the cell size and grid shape; the drawing
        /// is posted to the UI thread, where the WriteableBitmap objects are created. DoWork
        /// returns right after posting, and RunWorkerCompleted posts its callback later, so the
        /// collage is finished before navigation.
        /// </summary>
        private void _bwProcessing_DoWork(object sender, DoWorkEventArgs e)
        {
            int preWidth, preHeight;
            // The first frame's orientation sets the cell shape for every cell: 480x360 in
            // landscape and 360x480 in portrait.
            if (_previews[0].Orientation.ToString().Contains("Landscape"))
            {
                preWidth = 480;
                preHeight = 360;
            }
            else
            {
                preWidth = 360;
                preHeight = 480;
            }

            int columns = 0, rows = 0;
            // An unrecognized layout leaves both columns and rows at zero.
            switch (SettingsHelper.Layout)
            {
                case "2x2":
                    columns = 2;
                    rows = 2;
                    break;
                case "4x1":
                    columns = 4;
                    rows = 1;
                    break;
                case "4x2":
                    columns = 4;
                    rows = 2;
                    break;
            }

            // A capture that failed, for example after the page was left, leaves a cell with no
            // frame; the error goes to the completion handler instead of composing the grid.
            if (_previews.Count < columns * rows)
                throw new InvalidOperationException("A frame was not captured.");

            Dispatcher.BeginInvoke(() =>
                                       {
                                           // The size is the cells plus a FrameLength border on
                                           // every side and between cells: a 2x2 grid in landscape
                                           // gives 2*480+3*10 = 990 by 2*360+3*10 = 750.
                                           App.WriteableBitmap = new WriteableBitmap(preWidth * columns + FrameLength * (columns + 1), preHeight * rows + FrameLength * (rows + 1));
                                           App.WriteableBitmap.Clear(Colors.Black);

                                           for (int row = 0; row < rows; row++)
                                           {
                                               for (int column = 0; column < columns; column++)
                                               {
                                                   // Frames fill the grid row by row, so in 4x2, row 1
                                                   // column 2 takes frame 1*4+2 = 6.
                                                   int[] previewData = _previews[column + row * columns].Data;
                                                   Size previewSize = _previews[column + row * columns].Size;

                                                   var previewBitmap = new WriteableBitmap((int)previewSize.Width, (int)previewSize.Height).FromInt32Array(previewData);

                                                   PageOrientation orientation = _previews[column + row * columns].Orientation;
                                                   // These are the same rotations the preview brush
                                                   // used, so each frame comes out upright like the
                                                   // on-screen preview.
                                                   if (orientation == PageOrientation.LandscapeRight)
                                                       previewBitmap = previewBitmap.Rotate(180);
                                                   else if (orientation == PageOrientation.PortraitUp)
                                                       previewBitmap = previewBitmap.Rotate(90);

                                                   // Scaling to the cell size lets the source rectangle
                                                   // below cover the whole frame.
                                                   previewBitmap = previewBitmap.Resize(preWidth, preHeight, WriteableBitmapExtensions.Interpolation.Bilinear);

                                                   // Each cell starts after one leading border plus a
                                                   // cell and a border for each earlier column or row:
                                                   // column 1 of row 0 in landscape starts at x =
                                                   // 2*10+480 = 500, y = 10.
                                                   App.WriteableBitmap.Blit(
                                                       new Rect((column + 1) * FrameLength + column * preWidth, (row + 1) * FrameLength + row * preHeight, preWidth, preHeight),
                                                       previewBitmap,
                                                       new Rect(0, 0, preWidth, preHeight));
                                               }
                                           }

                                           // The effect covers the whole collage, borders
                                           // included, and any other Effect value leaves the
                                           // colors as they are.
                                           if (SettingsHelper.Effect == "grayscale")
                                               App.WriteableBitmap = App.WriteableBitmap.Grayscale();
                                           else if (SettingsHelper.Effect == "sepia")
                                               App.WriteableBitmap = App.WriteableBitmap.Sepia();
                                       });
        }

        /// <summary>
        /// e.Error carries the exception thrown by DoWork, such as the missing-frame check.
        /// </summary>
        private void _bwProcessing_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Dispatcher.BeginInvoke(() =>
                                       {
                                           ProcessingOutStoryboard.Begin();

                                           GetApplicationBarIconButton(ApplicationBarIconButtonIndex.Camera).IsEnabled = true;
                                           GetApplicationBarIconButton(ApplicationBarIconButtonIndex.Settings).IsEnabled = true;
                                           GetApplicationBarIconButton(ApplicationBarIconButtonIndex.Help).IsEnabled = true;
                                           GetApplicationBarMenuItem(ApplicationBarMenuItemIndex.About).IsEnabled = true;
                                           if (GetApplicationBarMenuItem(ApplicationBarMenuItemIndex.Buy) != null)
                                               GetApplicationBarMenuItem(ApplicationBarMenuItemIndex.Buy).IsEnabled = true;

                                           // The flag is cleared only after the collage is handed
                                           // to ViewPage through App.WriteableBitmap; a failed
                                           // series stays on this page.
                                           _inProgress = false;
                                           if (e.Error != null)
                                               MessageBox.Show("The pictures could not be taken.", "Quad Camera", MessageBoxButton.OK);
                                           else
                                               NavigationService.Navigate(new Uri("/ViewPage.xaml", UriKind.Relative));
                                       });
        }

        /// <summary>
        /// Holds one captured frame: the raw ARGB pixels, the preview resolution they were taken at
        /// and the page orientation when they were stored.
        /// </summary>
        private class Preview
        {
            public int[] Data { get; set; }
            public Size Size { get; set; }
            public PageOrientation Orientation { get; set; }
        }

        /// <summary>
        /// Positions in ApplicationBar.Buttons and MenuItems used by the getters below; Buy exists
        /// only after OnNavigatedTo has added it.
        /// </summary>
        private enum ApplicationBarIconButtonIndex { Camera = 0, Settings = 1, Help = 2 }
        private enum ApplicationBarMenuItemIndex { About = 0, Buy = 1 }

        #region Events

        private void CameraButton_Click(object sender, EventArgs e)
        {
            StartProcess();
        }

        private void SettingsButton_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/SettingsPage.xaml", UriKind.Relative));
        }

        private void HelpButton_Click(object sender, EventArgs e)
        {
            ToggleHelp();
        }

        /// <summary>
        /// Opens the store detail page for the app, and any failure to show the task is ignored.
        /// </summary>
        private void BuyMenu_Click(object sender, EventArgs e)
        {
            try
            {
                var task = new MarketplaceDetailTask
                               {
                                   ContentType = MarketplaceContentType.Applications,
                                   ContentIdentifier = "00000000-0000-0000-0000-000000000000"
                               };
                task.Show();
            }
            catch { }
        }

        private void AboutMenu_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/AboutPage.xaml", UriKind.Relative));
        }

        /// <summary>
        /// Indexes the buttons directly with no bounds check, because all three buttons are
        /// expected to be present.
        /// </summary>
        private ApplicationBarIconButton GetApplicationBarIconButton(ApplicationBarIconButtonIndex index)
        {
            return (ApplicationBarIconButton)ApplicationBar.Buttons[(int)index];
        }

        /// <summary>
        /// Returns null for an index past the end, which is how callers detect that Buy is absent.
        /// </summary>
        private ApplicationBarMenuItem GetApplicationBarMenuItem(ApplicationBarMenuItemIndex index)
        {
            if ((int)index >= ApplicationBar.MenuItems.Count)
                return null;

            return (ApplicationBarMenuItem)ApplicationBar.MenuItems[(int)index];
        }

        /// <summary>
        /// A half press focuses the camera, and any failure is ignored.
        /// </summary>
        private void CameraButtons_ShutterKeyHalfPressed(object sender, EventArgs e)
        {
            if (_camera != null)
            {
                try { _camera.Focus(); }
                catch { }
            }
        }

        /// <summary>
        /// A full press starts a series, just as the camera button does.
        /// </summary>
        private void CameraButtons_ShutterKeyPressed(object sender, EventArgs e)
        {
            StartProcess();
        }

        /// <summary>
        /// Releasing the key cancels the focus started by a half press.
        /// </summary>
        private void CameraButtons_ShutterKeyReleased(object sender, EventArgs e)
        {
            if (_camera != null)
            {
                try { _camera.CancelFocus(); }
                catch { }
            }
        }

        private void Help_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            HideHelp();
        }

        private void ToggleHelp()
        {
            if (_helpVisible)
                HideHelp();
            else
                ShowHelp();
        }

        /// <summary>
        /// The guard keeps the show animation from restarting while help is already visible.
        /// </summary>
        private void ShowHelp()
        {
            if (_helpVisible)
                return;

            _helpVisible = true;
            HelpInStoryboard.Begin();
        }

        /// <summary>
        /// The guard keeps the hide animation from playing when help is already hidden, for example
        /// when StartProcess calls this.
        /// </summary>
        private void HideHelp()
        {
            if (!_helpVisible)
                return;

            _helpVisible = false;
            HelpOutStoryboard.Begin();
        }

        #endregion
    }
}
