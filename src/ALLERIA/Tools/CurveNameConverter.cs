namespace RtmsApp.ALLERIA.Tools
{
    /// <summary>
    /// Curve names of the relay settings.
    /// </summary>
    public class CurveNameConverter
    {
        /// <summary>
        /// Curve name of a user-defined curve. It is not a four-part "type|manufacturer|model|curve"
        /// library name, so no library curve is loaded and timing runs on the user's test points.
        /// </summary>
        public const string USER_DEFINED_CURVE_NAME = "UserDefined";
    }
}
