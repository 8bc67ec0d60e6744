/*
 * Keeps the attached element's clip set to its own bounds, rebuilding the clip rectangle after
 * every size change so nothing drawn outside the element shows.
 */
using System.Windows;
using System.Windows.Interactivity;
using System.Windows.Media;

namespace QuadCamera.Core
{
    public class AutoClipBehavior : Behavior<FrameworkElement>
    {
        protected override void OnAttached()
        {
            AssociatedObject.SizeChanged += AssociatedObject_SizeChanged;
            base.OnAttached();
        }

        protected override void OnDetaching()
        {
            // Removing the handler here keeps a detached behavior from still reclipping the
            // element.
            AssociatedObject.SizeChanged -= AssociatedObject_SizeChanged;
            base.OnDetaching();
        }

        void AssociatedObject_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            var frameworkElement = AssociatedObject;
            if (frameworkElement != null)
            {
                var rect = new RectangleGeometry();
                rect.Rect = new Rect(0, 0, frameworkElement.ActualWidth, frameworkElement.ActualHeight);
                frameworkElement.Clip = rect;
            }
        }
    }
}
