/*
 * Shows the stored settings and writes each change straight back through SettingsHelper.
 */
using Microsoft.Phone.Controls;
using System.Windows;
using Microsoft.Phone.Marketplace;
using Microsoft.Phone.Tasks;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using QuadCamera.Utilities;

namespace QuadCamera
{
    public partial class SettingsPage : PhoneApplicationPage
    {
        public SettingsPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The stored values are put into the controls before the change handlers are attached, so
        /// filling the controls doesn't write the same values back.
        /// </summary>
        private void SettingsPage_Loaded(object sender, RoutedEventArgs e)
        {
            TimerSlider.Value = SettingsHelper.Timer;
            LayoutListPicker.SelectedItem = SettingsHelper.Layout;
            EffectListPicker.SelectedItem = SettingsHelper.Effect;
            ShutterSoundToggleSwitch.IsChecked = SettingsHelper.ShutterSound;

            TimerSlider.ValueChanged += TimerSlider_ValueChanged;
            LayoutListPicker.SelectionChanged += LayoutListPicker_SelectionChanged;
            EffectListPicker.SelectionChanged += EffectListPicker_SelectionChanged;
            ShutterSoundToggleSwitch.Checked += ShutterSoundToggleSwitch_Checked;
            ShutterSoundToggleSwitch.Unchecked += ShutterSoundToggleSwitch_Unchecked;
        }

        private void ShutterSoundToggleSwitch_Checked(object sender, RoutedEventArgs e)
        {
            SettingsHelper.ShutterSound = true;
        }

        private void ShutterSoundToggleSwitch_Unchecked(object sender, RoutedEventArgs e)
        {
            SettingsHelper.ShutterSound = false;
        }

        private void TimerSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (TimerSlider != null)
                SettingsHelper.Timer = TimerSlider.Value;
        }

        private void LayoutListPicker_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The casts assume the pickers hold strings, and these same strings are what
            // SettingsHelper stores and returns.
            SettingsHelper.Layout = (string)LayoutListPicker.SelectedItem;
        }

        private void EffectListPicker_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SettingsHelper.Effect = (string)EffectListPicker.SelectedItem;
        }
    }
}
