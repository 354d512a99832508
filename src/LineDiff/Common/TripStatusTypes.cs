/*
 * Enumerates trip test outcomes, with zero meaning not defined or untested.
 */
namespace RtmsApp.LineDiff.Common
{
    public enum TripStatusTypes
    {
        NotDefinedOrTested  = 0,
        NoTrip              = 1,
        Trip                = 2,
        TestInProgress      = 3
    }
}
