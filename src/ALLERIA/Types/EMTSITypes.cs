namespace RtmsApp.ALLERIA.Types
{
    /// <summary>
    /// Enumerates electromechanical TSI options used by ALLERIA.
    /// </summary>
    public enum EMTSITypes
    {
        NoTSI,
        TSI_2A,
        TSI_Point2A
    }
}
