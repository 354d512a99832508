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
        /// Culture the library's dialogs format numbers with; null means the thread's culture.
        /// </summary>
        public static CultureInfo Culture { get; set; }

        /// <summary>
        /// The culture in effect: Culture when set, else the thread's culture, which the callers
        /// format and parse the keypad's value with.
        /// </summary>
        internal static CultureInfo EffectiveCulture => Culture ?? CultureInfo.CurrentCulture;
    }
}
