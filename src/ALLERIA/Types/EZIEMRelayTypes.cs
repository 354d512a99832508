/*
 * Enumerates the relay kinds, each pinned to a fixed integer value.
 */
namespace RtmsApp.ALLERIA.Types
{
    public enum EZIEMRelayTypes
    {
        Numerical = 0,
        EM = 1,
        EMWithInst = 2
    }
}
