/*
 * Enumerates the shapes a line differential slope can take, numbered from zero.
 */
namespace RtmsApp.LineDiff.Settings
{
    public enum SlopeTypes
    {
        LineSegments = 0,
        ThroughOrigin = 1,
        XAxis = 2,
        FromBasePoint = 3,
        CubicSpline = 4,
        AlphaPlane = 5
    }
}
