/*
 * Tests a report-script key lookup and the drawing of the Min and Max marker shapes. The shape
 * test renders each shape onto a bare Skia surface and checks only which pixel rows got paint, so
 * it judges where a shape lies, not its exact outline.
 */
using System.Linq;
using LiveChartsCore.Drawing;
using LiveChartsCore.Motion;
using LiveChartsCore.SkiaSharpView.Drawing;
using RtmsApp.ALLERIA.Models;
using RtmsApp.ALLERIA.RTMSReport;
using RtmsApp.ALLERIA.Views;
using SkiaSharp;
using Xunit;

namespace RtmsApp.Tests.ALLERIA
{
    public class ALLERIAScriptAndShapeTests
    {
        [Fact]
        public void GetAddToScript_GivesTheSetLineOfAKey()
        {
            // A known key gives its SET line with nothing after the equals sign. An unknown key
            // gives null, not an empty string.
            var handler = new EZIRTMSTestScriptHandler(new EZINPDataModel(), null);

            Assert.Equal("'SET ALLERIA_TSI_TEST_NAME = ", handler.GetAddToScript("ALLERIA_TSI_TEST_NAME"));
            Assert.Null(handler.GetAddToScript("NO_SUCH_KEY"));
        }

        /// <summary>
        /// Draws the shape into a 40 x 40 surface at (10, 10) with size 20 and returns the rows
        /// that got any pixel.
        /// </summary>
        private static int[] DrawnRows(IDrawnElement<SkiaSharpDrawingContext> shape)
        {
            var info = new SKImageInfo(40, 40);
            using (var surface = SKSurface.Create(info))
            using (var paint = new SKPaint { Color = SKColors.White, StrokeWidth = 1, IsAntialias = false })
            {
                // Clearing to transparent lets any nonzero alpha mark a drawn pixel. Antialiasing
                // is off so that faint edge pixels don't widen the set of rows.
                surface.Canvas.Clear(SKColors.Transparent);
                shape.Draw(new SkiaSharpDrawingContext(new CoreMotionCanvas(), info, surface, surface.Canvas, false) { ActiveSkiaPaint = paint });
                using (var image = surface.Snapshot())
                using (var bitmap = SKBitmap.FromImage(image))
                {
                    // A row counts if any of its 40 pixels has nonzero alpha.
                    return Enumerable.Range(0, 40).Where(y => Enumerable.Range(0, 40).Any(x => bitmap.GetPixel(x, y).Alpha != 0)).ToArray();
                }
            }
        }

        [Fact]
        public void MinShape_PointsUpInTheLowerHalf_MaxShape_PointsDownInTheUpperHalf()
        {
            int[] min = DrawnRows(new MinShape { X = 10, Y = 10, Width = 20, Height = 20 });
            int[] max = DrawnRows(new MaxShape { X = 10, Y = 10, Width = 20, Height = 20 });

            // The 20-pixel box spans rows 10 to 30 with its middle at 20. With about a pixel of
            // slack, the Min shape must fill rows 20-30 and the Max shape rows 10-20.
            Assert.InRange(min.First(), 19, 21);
            Assert.InRange(min.Last(), 29, 30);
            Assert.InRange(max.First(), 9, 10);
            Assert.InRange(max.Last(), 19, 21);
        }
    }
}
