namespace RtmsApp.Tools
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Media;

    /// <summary>
    /// Interpolation on the ALLERIA time curves and plane geometry for the LineDiff slope and
    /// alpha-plane charts. Angles are in degrees, counter-clockwise from the positive X axis.
    /// </summary>
    public static class MathExtensions
    {
        /// <summary>
        /// Which value to give where the known coordinates are equal, such as the two ends of a
        /// vertical step in a curve.
        /// </summary>
        public enum InterpolateKnownEqualMode
        {
            ReturnMin,
            ReturnMax
        }

        #region Interpolation
        /// <summary>
        /// Y on the line through p1 and p2 at x. When p1 and p2 have the same X, the lower or the
        /// higher Y is given, as the mode says.
        /// </summary>
        public static double InterpolateYFromLine(Point p1, Point p2, double x, InterpolateKnownEqualMode mode)
        {
            if (p1.X == p2.X)
                return mode == InterpolateKnownEqualMode.ReturnMin ? Math.Min(p1.Y, p2.Y) : Math.Max(p1.Y, p2.Y);
            return p1.Y + (x - p1.X) * (p2.Y - p1.Y) / (p2.X - p1.X);
        }

        /// <summary>
        /// X on the line through p1 and p2 at y. When p1 and p2 have the same Y, the lower or the
        /// higher X is given, as the mode says.
        /// </summary>
        public static double InterpolateXFromLine(Point p1, Point p2, double y, InterpolateKnownEqualMode mode)
        {
            if (p1.Y == p2.Y)
                return mode == InterpolateKnownEqualMode.ReturnMin ? Math.Min(p1.X, p2.X) : Math.Max(p1.X, p2.X);
            return p1.X + (y - p1.Y) * (p2.X - p1.X) / (p2.Y - p1.Y);
        }

        /// <summary>
        /// Y of the curve at x, from every curve segment whose X range holds x; where several
        /// segments meet at x with different Y (a vertical step), the mode picks the lowest or the
        /// highest. NaN when the curve is empty or x lies outside its X range.
        /// </summary>
        public static double InterpolateYFromCurve(double x, IList<Point> curve, InterpolateKnownEqualMode mode)
        {
            var found = new List<double>();
            if (curve.Count == 1 && curve[0].X == x)
                found.Add(curve[0].Y);
            for (int i = 0; i < curve.Count - 1; i++)
            {
                Point p1 = curve[i];
                Point p2 = curve[i + 1];
                if (x >= Math.Min(p1.X, p2.X) && x <= Math.Max(p1.X, p2.X))
                    found.Add(InterpolateYFromLine(p1, p2, x, mode));
            }
            if (found.Count == 0)
                return double.NaN;
            return mode == InterpolateKnownEqualMode.ReturnMin ? found.Min() : found.Max();
        }
        #endregion

        #region Polar coordinates
        /// <summary>
        /// The point at radius and angle in degrees from origin.
        /// </summary>
        public static Point FromPolarDegrees(this Point origin, double radius, double angleDeg)
        {
            double rad = angleDeg * Math.PI / 180.0;
            return new Point(origin.X + radius * Math.Cos(rad), origin.Y + radius * Math.Sin(rad));
        }

        /// <summary>
        /// Distance from the origin and angle in degrees, from -180 to 180.
        /// </summary>
        public static (double Radius, double Angle) ToPolar(this Point p)
        {
            return (Math.Sqrt(p.X * p.X + p.Y * p.Y), Math.Atan2(p.Y, p.X) * 180.0 / Math.PI);
        }
        #endregion

        #region Lines and shapes
        /// <summary>
        /// Points where the segment b crosses the outline of a, nearest to b's start point first.
        /// Curves in a are flattened to straight pieces first.
        /// </summary>
        public static Point[] GetIntersectionPoints(Geometry a, LineGeometry b)
        {
            var points = new List<Point>();
            foreach (PathFigure figure in a.GetFlattenedPathGeometry(0.0001, ToleranceType.Absolute).Figures)
            {
                var outline = new List<Point> { figure.StartPoint };
                foreach (PathSegment segment in figure.Segments)
                {
                    if (segment is LineSegment line)
                        outline.Add(line.Point);
                    else if (segment is PolyLineSegment polyLine)
                        outline.AddRange(polyLine.Points);
                }
                if (figure.IsClosed)
                    outline.Add(figure.StartPoint);

                for (int i = 0; i < outline.Count - 1; i++)
                {
                    if (TryIntersect(outline[i], outline[i + 1], b.StartPoint, b.EndPoint, true, out Point crossing))
                        points.Add(crossing);
                }
            }
            return points.OrderBy(p => (p - b.StartPoint).Length).ToArray();
        }

        /// <summary>
        /// The area of g shrunk (Min) and grown (Max) by tolerance on every side, so a point lies
        /// within tolerance of g's outline when it is inside Max and outside Min. A null g gives
        /// null shapes.
        /// </summary>
        public static (Geometry Min, Geometry Max) CreateMinMaxShapes(this Geometry g, double tolerance)
        {
            if (g == null)
                return (null, null);
            var band = g.GetWidenedPathGeometry(new Pen(Brushes.Black, 2 * tolerance), 0.0001, ToleranceType.Absolute);
            return (Geometry.Combine(g, band, GeometryCombineMode.Exclude, null, 0.0001, ToleranceType.Absolute),
                    Geometry.Combine(g, band, GeometryCombineMode.Union, null, 0.0001, ToleranceType.Absolute));
        }

        /// <summary>
        /// Sets line to run from through with the given gradient (rise per unit of X) and returns
        /// it. GetY and FindIntersection treat such a line as endless.
        /// </summary>
        public static LineGeometry CreateWithSlope(LineGeometry line, Point through, double gradient)
        {
            line.StartPoint = through;
            line.EndPoint = new Point(through.X + 1, through.Y + gradient);
            return line;
        }

        /// <summary>
        /// Y at x on the endless line through line's two points.
        /// </summary>
        public static double GetY(LineGeometry line, double x)
        {
            return InterpolateYFromLine(line.StartPoint, line.EndPoint, x, InterpolateKnownEqualMode.ReturnMin);
        }

        /// <summary>
        /// Sets intersection to where the endless lines through a and through b cross. Parallel
        /// lines leave it unchanged and give false.
        /// </summary>
        public static bool FindIntersection(LineGeometry a, LineGeometry b, ref Point intersection)
        {
            if (!TryIntersect(a.StartPoint, a.EndPoint, b.StartPoint, b.EndPoint, false, out Point crossing))
                return false;
            intersection = crossing;
            return true;
        }

        /// <summary>
        /// Crossing of the lines p1-p2 and p3-p4; with segmentsOnly the crossing must lie on both
        /// segments.
        /// </summary>
        private static bool TryIntersect(Point p1, Point p2, Point p3, Point p4, bool segmentsOnly, out Point crossing)
        {
            crossing = default(Point);
            Vector d1 = p2 - p1;
            Vector d2 = p4 - p3;
            double denominator = Vector.CrossProduct(d1, d2);
            if (denominator == 0)
                return false;
            double t = Vector.CrossProduct(p3 - p1, d2) / denominator;
            double u = Vector.CrossProduct(p3 - p1, d1) / denominator;
            if (segmentsOnly && (t < 0 || t > 1 || u < 0 || u > 1))
                return false;
            crossing = p1 + t * d1;
            return true;
        }
        #endregion
    }
}
