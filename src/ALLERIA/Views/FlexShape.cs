/*
 * Chart point geometry that draws the circle SVG path from SVGPoints.
 */
using LiveChartsCore.Drawing;
using LiveChartsCore.SkiaSharpView.Drawing.Geometries;
using SkiaSharp;

namespace RtmsApp.ALLERIA.Views
{
    public class FlexShape : BaseSVGPathGeometry
    {
        /// <summary>
        /// Parsed once and shared by every instance.
        /// </summary>
        private static SKPath _path = SKPath.ParseSvgPathData(SVGPoints.Circle);

        public FlexShape() : base(_path)
        {
        }
    }
}
