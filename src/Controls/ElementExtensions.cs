using System.Windows;
using System.Windows.Media;

namespace RtmsApp.Controls
{
    /// <summary>
    /// Class ElementExtensions.
    /// </summary>
    public static class ElementExtensions
    {
        /// <summary>
        /// Determines whether the specified element is user visible.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <returns><c>true</c> if the specified element is user visible; otherwise, <c>false</c>.</returns>
        public static bool IsUserVisible(this UIElement element)
        {
            // An element that is not visible, or that has no visual parent, counts as not visible
            // to the user.
            if (!element.IsVisible)
                return false;

            var container = VisualTreeHelper.GetParent(element) as FrameworkElement;
            if (container == null)
                return false;

            // The element's bounds are mapped into the parent's coordinates so that transforms and
            // offsets are included.
            Rect bounds = element.TransformToAncestor(container).TransformBounds(new Rect(0.0, 0.0, element.RenderSize.Width, element.RenderSize.Height));
            Rect rect = new Rect(0.0, 0.0, container.ActualWidth, container.ActualHeight);
            // This is true when any part overlaps the parent's actual area. It does not test
            // whether ancestors further up clip the element.
            return rect.IntersectsWith(bounds);
        }
    }
}
