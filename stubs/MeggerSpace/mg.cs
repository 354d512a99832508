// Stand-in for the maker's MeggerSpace UI library (not available here): the global flags of its
// controls, as RtmsApp uses them.
namespace MeggerSpace
{
    /// <summary>
    /// Library-wide settings shared by the MeggerSpace controls.
    /// </summary>
    public static class mg
    {
        /// <summary>
        /// True when the screen is used by touch. The app keeps it in step with App.TouchMode.
        /// </summary>
        public static bool m_bTouchMode = false;
    }
}
