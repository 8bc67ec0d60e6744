/*
 * Shows one WriteableBitmap inside the control and lets the user zoom and pan it. Setting Source
 * scales the bitmap so it just fits, and this fitted scale becomes the lower bound for zooming. A
 * double tap switches between the fitted scale and 1, a pinch zooms between the fitted scale and
 * 2, and drags and flicks pan the image only while _isZoomed is set. Every gesture handler first
 * stops FlickStoryboard so the running inertia animation doesn't overwrite the transform the
 * handler is about to change.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using QuadCamera.Core;
using System.Windows.Interactivity;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Microsoft.Xna.Framework;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;

namespace QuadCamera.Controls
{
    public partial class Picture : UserControl
    {
        public ImageSource Source
        {
            get
            {
                return Image.Source;
            }
            set
            {
                // The value must be a WriteableBitmap, because every step below casts to it. The
                // fit scale is 1 over the larger of the two size ratios. For example, a 1600x1200
                // bitmap in a 480x800 control gives ratios 3.33 and 1.5, so the scale is 0.3.
                // Centring the transform on the bitmap's middle makes the image shrink toward the
                // spot RecalculateImagePosition puts at the control's centre.
                Image.Source = value;
                if (Image.Source != null)
                {
                    (Image.RenderTransform as CompositeTransform).ScaleX =
                    (Image.RenderTransform as CompositeTransform).ScaleY = _initialScale =
                        1 / Math.Max((Image.Source as WriteableBitmap).PixelWidth / ActualWidth, (Image.Source as WriteableBitmap).PixelHeight / ActualHeight);

                    (Image.RenderTransform as CompositeTransform).CenterX = (Image.Source as WriteableBitmap).PixelWidth / 2;
                    (Image.RenderTransform as CompositeTransform).CenterY = (Image.Source as WriteableBitmap).PixelHeight / 2;
                    (Image.RenderTransform as CompositeTransform).TranslateX = 0;
                    (Image.RenderTransform as CompositeTransform).TranslateY = 0;

                    RecalculateImagePosition();

                    Image.Visibility = Visibility.Visible;

                    // A new picture always starts at the fitted scale, so panning stays off until
                    // the user zooms in.
                    _isZoomed = false;
                }
                else
                {
                    Image.Visibility = Visibility.Collapsed;
                }
            }
        }

        public Picture()
        {
            InitializeComponent();
        }

        private void Picture_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            RecalculateImagePosition();
        }

        /// <summary>
        /// Places the image at its natural pixel size with its centre on the control's centre, and
        /// lets the render transform do the scaling. For example, 480 - 1600 / 2 puts a
        /// 1600-pixel-wide bitmap at Left -560 in a 480-wide control. It runs again on every size
        /// change because the offsets depend on ActualWidth and ActualHeight.
        /// </summary>
        private void RecalculateImagePosition()
        {
            if (Image.Source == null)
                return;

            Image.SetValue(Canvas.LeftProperty, ActualWidth / 2 - (Image.Source as WriteableBitmap).PixelWidth / 2);
            Image.SetValue(Canvas.TopProperty, ActualHeight / 2 - (Image.Source as WriteableBitmap).PixelHeight / 2);
        }

        private void GestureListener_DoubleTap(object sender, Microsoft.Phone.Controls.GestureEventArgs e)
        {
            if (Image.Source == null)
                return;

            FlickStoryboard.Stop();

            // Both values are compared as Single, so tiny double rounding differences between the
            // two scales still count as equal.
            if ((Single)((Image.RenderTransform as CompositeTransform).ScaleX) > (Single)_initialScale)
            {
                (Image.RenderTransform as CompositeTransform).ScaleX =
                (Image.RenderTransform as CompositeTransform).ScaleY = _initialScale;
                (Image.RenderTransform as CompositeTransform).TranslateX = 0;
                (Image.RenderTransform as CompositeTransform).TranslateY = 0;

                _isZoomed = false;
            }
            else
            {
                (Image.RenderTransform as CompositeTransform).ScaleX =
                (Image.RenderTransform as CompositeTransform).ScaleY = 1;

                (Image.RenderTransform as CompositeTransform).TranslateX = 0;
                (Image.RenderTransform as CompositeTransform).TranslateY = 0;

                // A scale of 1 shows the bitmap pixel for pixel, and the translation is reset so
                // the zoom centres on the image.
                _isZoomed = true;
            }
        }

        private void GestureListener_DragDelta(object sender, DragDeltaGestureEventArgs e)
        {
            if (Image.Source == null)
                return;

            if (!_isZoomed)
                return;

            FlickStoryboard.Stop();

            (Image.RenderTransform as CompositeTransform).TranslateX += e.HorizontalChange;
            (Image.RenderTransform as CompositeTransform).TranslateY += e.VerticalChange;
        }

        private double _pinchStartScale;
        private double _initialScale;
        private bool _isZoomed;

        private void GestureListener_PinchStarted(object s, PinchStartedGestureEventArgs e)
        {
            if (Image.Source == null)
                return;

            FlickStoryboard.Stop();

            // Each PinchDelta ratio is applied to this starting scale, not to the last scale set.
            _pinchStartScale = (Image.RenderTransform as CompositeTransform).ScaleX;

            _isZoomed = true;
        }

        void GestureListener_PinchDelta(object s, PinchGestureEventArgs e)
        {
            if (Image.Source == null)
                return;

            FlickStoryboard.Stop();

            // A new scale is applied only if it lies between the fitted scale and 2. Anything
            // outside that range is ignored, so the last accepted scale stays. For example, with a
            // start of 0.3, a ratio of 5 gives 1.5 and is applied, while a ratio of 8 gives 2.4
            // and is dropped.
            if (_pinchStartScale * e.DistanceRatio >= _initialScale)
            {
                if (_pinchStartScale * e.DistanceRatio <= 2)
                {
                    (Image.RenderTransform as CompositeTransform).ScaleX =
                        (Image.RenderTransform as CompositeTransform).ScaleY = _pinchStartScale * e.DistanceRatio;

                    if ((Image.RenderTransform as CompositeTransform).ScaleX == _initialScale)
                        _isZoomed = false;
                }
            }
        }

        private void GestureListener_Flick(object sender, FlickGestureEventArgs e)
        {
            if (Image.Source == null)
                return;

            if (!_isZoomed)
                return;

            FlickStoryboard.Stop();

            (FlickStoryboard.Children[0] as DoubleAnimationUsingKeyFrames).KeyFrames[0].Value = (Image.RenderTransform as CompositeTransform).TranslateX;
            (FlickStoryboard.Children[0] as DoubleAnimationUsingKeyFrames).KeyFrames[1].Value = (Image.RenderTransform as CompositeTransform).TranslateX + e.HorizontalVelocity / 10;
            (FlickStoryboard.Children[1] as DoubleAnimationUsingKeyFrames).KeyFrames[0].Value = (Image.RenderTransform as CompositeTransform).TranslateY;
            (FlickStoryboard.Children[1] as DoubleAnimationUsingKeyFrames).KeyFrames[1].Value = (Image.RenderTransform as CompositeTransform).TranslateY + e.VerticalVelocity / 10;

            FlickStoryboard.Begin();
        }
    }
}
