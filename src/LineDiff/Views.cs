/*
 * Numbers the line differential views. Timing and Pickup each have separate Local and Remote
 * entries, and AlphaPlane views come last.
 */
namespace RtmsApp.LineDiff
{
    public enum Views
    {
        Previous        = 0,
        Settings        = 1,
        Connections     = 2,
        Stabilization   = 3,
        Timing_Local    = 4,
        Timing_Remote   = 5,
        Pickup_Local    = 6,
        Pickup_Remote   = 7, 
        Slope           = 8,
        Shot            = 9,
        AlphaPlaneSearch = 10, 
        AlphaPlaneShot = 11
    }
}
