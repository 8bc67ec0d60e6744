/*
 * Keeps App.WriteableBitmap across a deactivation in which the app's process may end. On
 * deactivation the raw pixel bytes go to a file in isolated storage, and the bitmap's size goes
 * into PhoneApplicationService state. On activation, when the instance was not kept, the bitmap is
 * rebuilt from both. On closing the file is deleted.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows;
using Microsoft.Phone.Shell;
using System.Windows.Media.Imaging;

namespace QuadCamera.Utilities
{
    public static class CacheHelper
    {
        private const string WriteableBitmapFile = "WriteableBitmap.dat";
        private const string WriteableBitmapSizeKey = "WriteableBitmapSize";

        public static void ApplicationActivated()
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // The file alone is not enough: the pixel count comes from the size in page state,
                // so both must be present.
                if (store.FileExists(WriteableBitmapFile) && PhoneApplicationService.Current.State.ContainsKey(WriteableBitmapSizeKey))
                {
                    using (var stream = store.OpenFile(WriteableBitmapFile, FileMode.Open, FileAccess.Read))
                    {
                        using (var reader = new BinaryReader(stream))
                        {
                            var size = (Size)PhoneApplicationService.Current.State[WriteableBitmapSizeKey];

                            App.WriteableBitmap = new WriteableBitmap((int)size.Width, (int)size.Height);

                            // Each pixel takes 4 bytes. For example, a 640x480 bitmap reads
                            // 1,228,800 bytes.
                            var pixels = new byte[App.WriteableBitmap.Pixels.Length * 4];
                            reader.Read(pixels, 0, pixels.Length);

                            System.Buffer.BlockCopy(pixels, 0, App.WriteableBitmap.Pixels, 0, pixels.Length);

                            reader.Close();
                        }

                        stream.Close();
                    }

                    try
                    {
                        // The file is removed once it has been restored, so a later activation
                        // can't load an old picture. Errors while deleting are ignored.
                        store.DeleteFile(WriteableBitmapFile);
                    }
                    catch
                    {
                    }
                }
            }
        }

        public static void ApplicationDeactivated()
        {
            if (App.WriteableBitmap != null)
            {
                using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    using (var stream = store.OpenFile(WriteableBitmapFile, FileMode.Create, FileAccess.Write, FileShare.None))
                    {
                        using (var writer = new BinaryWriter(stream))
                        {
                            var pixels = new byte[App.WriteableBitmap.Pixels.Length * 4];
                            System.Buffer.BlockCopy(App.WriteableBitmap.Pixels, 0, pixels, 0, pixels.Length);

                            writer.Write(pixels, 0, pixels.Length);

                            writer.Close();
                        }

                        stream.Close();
                    }
                }

                // The old entry is removed first because Add on a dictionary throws if the key
                // already exists.
                if (PhoneApplicationService.Current.State.ContainsKey(WriteableBitmapSizeKey))
                    PhoneApplicationService.Current.State.Remove(WriteableBitmapSizeKey);

                // ApplicationActivated reads this Size back to size the new bitmap before it
                // copies in the saved bytes.
                PhoneApplicationService.Current.State.Add(WriteableBitmapSizeKey, new Size(App.WriteableBitmap.PixelWidth, App.WriteableBitmap.PixelHeight));
            }
        }

        public static void ApplicationClosing()
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (store.FileExists(WriteableBitmapFile))
                {
                    try
                    {
                        store.DeleteFile(WriteableBitmapFile);
                    }
                    catch
                    {
                    }
                }
            }
        }
    }
}
