/*
 * Chart point geometry that strokes an upward-pointing triangle, with its apex at the centre of
 * its bounds and its base on the bottom edge, half as wide as the bounds.
 */
using LiveChartsCore.Drawing;
using LiveChartsCore.SkiaSharpView.Drawing;
using SkiaSharp;

namespace RtmsApp.ALLERIA.Views
{
    public class MinShape : BoundedDrawnGeometry, IDrawnElement<SkiaSharpDrawingContext>
    {
        // 삼각형 모양 그리는 메서드
        public void Draw(SkiaSharpDrawingContext context)
        {
            // Uses the context's active paint; the shape is three separate lines, not a closed
            // path.
            var paint = context.ActiveSkiaPaint;
            var canvas = context.Canvas;

            float halfWidth = Width / 2f;
            float quarterWidth = Width / 4f;
            float halfHeight = Height / 2f;

            // Apex point; with X=0, Y=0 and Width=Height=8 it is (4,4), and the base runs from x=2
            // to x=6 at y=8.
            float centerX = X + halfWidth;
            float centerY = Y + halfHeight;

            // 세 선 연결
            canvas.DrawLine(centerX, centerY, centerX - quarterWidth, Y + Height, paint);
            canvas.DrawLine(centerX - quarterWidth, Y + Height, centerX + quarterWidth, Y + Height, paint);
            canvas.DrawLine(centerX + quarterWidth, Y + Height, centerX, centerY, paint);
        }
    }
}
