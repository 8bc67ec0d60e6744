/*
 * Shows the bitmap in App.WriteableBitmap in the Picture control and saves it to the media
 * library. In the trial version saving is blocked, and the user is offered the marketplace page
 * instead.
 */
using System;
using Microsoft.Phone.Controls;
using System.Windows;
using Microsoft.Phone.Marketplace;
using Microsoft.Phone.Tasks;
using System.Windows.Controls;
using QuadCamera.Core;
using Microsoft.Xna.Framework;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Windows.Navigation;
using Telerik.Windows.Controls;

namespace QuadCamera
{
    public partial class ViewPage : PhoneApplicationPage
    {
        public ViewPage()
        {
            InitializeComponent();
        }

        private void ViewPage_Loaded(object sender, RoutedEventArgs e)
        {
            // With no bitmap there is nothing to show, so the page goes back at once, and return
            // stops the code from assigning a null source.
            if(App.WriteableBitmap == null)
            {
                NavigationService.GoBack();
                return;
            }

            Picture.Source = App.WriteableBitmap;
        }

        private void SaveButton_Click(object sender, System.EventArgs e)
        {
            var info = new LicenseInformation();
            if(info.IsTrial())
            {
                RadMessageBox.Show(new object[] { "buy", "cancel" }, "Save", "Save is not available in trial version. Buy application to unlock this function.", null, false, false, HorizontalAlignment.Stretch, VerticalAlignment.Top,
                    (args) =>
                    {
                        // A null ClickedButton means the box was closed without pressing a button,
                        // so nothing happens.
                        if(args.ClickedButton == null)
                        {
                            return;
                        }

                        // Index 0 is the "buy" entry in the button list given above.
                        if(args.ButtonIndex == 0)
                        {
                            var task = new MarketplaceDetailTask();
                            task.ContentType = MarketplaceContentType.Applications;
                            task.ContentIdentifier = "00000000-0000-0000-0000-000000000000";
                        
                            try
                            {
                                // Any exception from opening the marketplace page is ignored, so
                                // the message box callback simply ends.
                                task.Show();
                            }
                            catch
                            {
                            }
                        }
                    }
                );
            }
            else
            {
                try
                {
                    // A new GUID in the name gives each save a different file name.
                    App.WriteableBitmap.SaveToMediaLibrary("QuadCamera-" + Guid.NewGuid().ToString() + ".jpg", false);

                    // The status text is queued on the UI dispatcher instead of being set
                    // directly.
                    Dispatcher.BeginInvoke(delegate()
                    {
                        SaveTextBlock.Text = "Save successful";
                    });
                }
                catch
                {
                    Dispatcher.BeginInvoke(delegate()
                    {
                        SaveTextBlock.Text = "Save failed";
                    });
                }

                // The storyboard runs after both success and failure, once the status text has
                // been queued.
                SaveStoryboard.Begin();
            }
        }
    }
}
