/*
 * Shows the about page: it appends the running assembly's major and minor version to the version
 * text and opens the web browser when the hyperlink is clicked, ignoring any failure to do so.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using System.Reflection;
using Microsoft.Phone.Tasks;

namespace QuadCamera
{
    public partial class AboutPage : PhoneApplicationPage
    {
        public AboutPage()
        {
            InitializeComponent();

            var appVersion = new AssemblyName(Assembly.GetExecutingAssembly().FullName);
            VersionTextBlock.Text += appVersion.Version.Major + "." + appVersion.Version.Minor;
        }

        private void HyperlinkButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var task = new WebBrowserTask { Uri = new Uri("http://www.developer-site.example") };
                task.Show();
            }
            catch { }
        }
    }
}
