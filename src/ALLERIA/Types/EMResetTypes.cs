namespace RtmsApp.ALLERIA.Types
{
    /// <summary>
    /// Enumerates electromechanical reset options supported by ALLERIA.
    /// </summary>
    public enum EMResetTypes
    {
        /// <summary>
        /// ResetForXs presumably holds a reset for a configured time; treat the values as opaque
        /// codes, and keep their order, since other code may depend on it.
        /// </summary>
        NoEMReset,
        ResetForXs,
        EnableEMReset
    }
}
