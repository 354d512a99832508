using System.Windows.Media;

namespace RtmsApp.Controls
{
    /// <summary>
    /// Class GeometryExtensions.
    /// </summary>
    public static class GeometryExtensions
    {
        /// <summary>
        /// Adds the transform.
        /// </summary>
        /// <param name="this">The this.</param>
        /// <param name="NewTransform">The new.</param>
        public static void AddTransform(this Geometry @this, Transform NewTransform)
        {
            // The new transform goes first in the group, so it applies before the existing one.
            // AddYFlipTransform relies on this order.
            if (@this.Transform != null)
            {
                var group = new TransformGroup();
                group.Children.Add(NewTransform);
                group.Children.Add(@this.Transform);
                @this.Transform = group;
            }
            else
            {
                @this.Transform = NewTransform;
            }
        }
    }
}
