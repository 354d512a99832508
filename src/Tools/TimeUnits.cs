/*
 * Enumerates two time units, with seconds as the default zero value.
 */
namespace RtmsApp.Tools
{
    public enum TimeUnits
    {
        Seconds = 0,
        Milliseconds=1
    }
}
