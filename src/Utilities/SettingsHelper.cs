/*
 * Typed static properties over IsolatedStorageSettings.ApplicationSettings, one key per setting.
 * Each getter returns a fixed default when its key is absent. The defaults are a timer of 0.1,
 * layout "2x2", effect "none" and shutter sound on. The setters only assign the dictionary entry;
 * no Save call is made here.
 */
using System;
using System.IO.IsolatedStorage;

namespace QuadCamera.Utilities
{
    public static class SettingsHelper
    {
        private const string TimerKey = "Timer";
        public static Double Timer
        {
            get 
            {
                if (IsolatedStorageSettings.ApplicationSettings.Contains(TimerKey))
                    return Convert.ToDouble(IsolatedStorageSettings.ApplicationSettings[TimerKey]);
                else
                    return 0.1;
            }
            set
            {
                IsolatedStorageSettings.ApplicationSettings[TimerKey] = value;
            }
        }

        private const string LayoutKey = "Layout";
        public static String Layout
        {
            get
            {
                // A stored non-string value is turned into text with ToString.
                if (IsolatedStorageSettings.ApplicationSettings.Contains(LayoutKey))
                    return IsolatedStorageSettings.ApplicationSettings[LayoutKey].ToString();
                else
                    return "2x2";
            }
            set
            {
                IsolatedStorageSettings.ApplicationSettings[LayoutKey] = value;
            }
        }

        private const string EffectKey = "Effect";
        public static String Effect
        {
            get
            {
                if (IsolatedStorageSettings.ApplicationSettings.Contains(EffectKey))
                    return IsolatedStorageSettings.ApplicationSettings[EffectKey].ToString();
                else
                    return "none";
            }
            set
            {
                IsolatedStorageSettings.ApplicationSettings[EffectKey] = value;
            }
        }

        private const string ShutterSoundKey = "ShutterSound";
        public static Boolean ShutterSound
        {
            get
            {
                // If the key has never been written, the shutter sound is on.
                if (IsolatedStorageSettings.ApplicationSettings.Contains(ShutterSoundKey))
                    return Convert.ToBoolean(IsolatedStorageSettings.ApplicationSettings[ShutterSoundKey]);
                else
                    return true;
            }
            set
            {
                IsolatedStorageSettings.ApplicationSettings[ShutterSoundKey] = value;
            }
        }
    }
}
