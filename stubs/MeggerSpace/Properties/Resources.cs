// Stand-in for the maker's MeggerSpace UI library (not available here): the culture of its
// resources, as RtmsApp sets it.
namespace MeggerSpace.Properties
{
    using System.Globalization;

    /// <summary>
    /// Resource settings of the MeggerSpace library.
    /// </summary>
    public static class Resources
    {
        /// <summary>
        /// Culture the library's dialogs format numbers with; null means the thread's UI culture.
        /// </summary>
        public static CultureInfo Culture { get; set; }

        /// <summary>
        /// The culture in effect: Culture when set, else the thread's UI culture.
        /// </summary>
        internal static CultureInfo EffectiveCulture => Culture ?? CultureInfo.CurrentUICulture;
    }
}
