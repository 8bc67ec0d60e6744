// Stand-in for the phone's camera (Microsoft.Devices), a device that is not rebuilt: each preview grab is a generated
// test picture in another colour, brighter at the top, with a white arrow pointing up.
using System;
using System.Threading;
using System.Windows;

namespace Microsoft.Devices
{
    public enum CameraType { Primary, FrontFacing }
    public enum FlashMode { On, Off, Auto, RedEyeReduction }

    public class CameraOperationCompletedEventArgs : EventArgs
    {
        public bool Succeeded { get; internal set; }
    }

    public abstract class Camera : IDisposable
    {
        private protected bool Disposed;

        public static bool IsCameraTypeSupported(CameraType type) => type == CameraType.Primary;

        public Size PreviewResolution => new Size(640, 480);
        public event EventHandler<CameraOperationCompletedEventArgs> Initialized;

        /// <summary>Initialized is raised off the UI thread once the camera is a video brush's source.</summary>
        internal void Start() =>
            ThreadPool.QueueUserWorkItem(_ => Events.Raise(this, nameof(Initialized), new CameraOperationCompletedEventArgs { Succeeded = true }));

        public void Dispose() => Disposed = true;
    }

    public class PhotoCamera : Camera
    {
        private static readonly int[] Palette = { 0xC03030, 0x30A030, 0x3050C0, 0xC0A020, 0x20A0A0, 0xA030A0, 0xD07020, 0x606060 };
        private static int _grabs;

        public PhotoCamera(CameraType type) { }

        public FlashMode FlashMode { get; set; }

        public void Focus() => ObjectDisposedException.ThrowIf(Disposed, this);

        public void CancelFocus() => ObjectDisposedException.ThrowIf(Disposed, this);

        public void GetPreviewBufferArgb32(int[] pixelData)
        {
            ObjectDisposedException.ThrowIf(Disposed, this);
            var colour = Palette[Interlocked.Increment(ref _grabs) % Palette.Length];
            for (var y = 0; y < 480; y++)
            {
                for (var x = 0; x < 640; x++)
                {
                    var arrow = y > 40 && y < 200 && Math.Abs(x - 320) < (y - 40) / 2;
                    var pixel = 0;
                    for (var shift = 0; shift < 24; shift += 8)
                        pixel |= (arrow ? 255 : (colour >> shift & 255) * (600 - y) / 600) << shift;
                    pixelData[y * 640 + x] = unchecked((int)0xFF000000) | pixel;
                }
            }
        }
    }

    /// <summary>The camera key; the host raises its events.</summary>
    public static class CameraButtons
    {
        public static event EventHandler ShutterKeyHalfPressed;
        public static event EventHandler ShutterKeyPressed;
        public static event EventHandler ShutterKeyReleased;
    }
}
