namespace RtmsApp.Tools
{
    using System;

    public static class StringExtensions
    {
        /// <summary>
        /// Gives the text between startMarker and the next endMarker after it. For example,
        /// "RTMSLD_NP:1:abc" with "RTMSLD_NP:" and ":" gives "1". Returns false, with a null
        /// result, when either marker is missing.
        /// </summary>
        public static bool TrySubstring(this string source, out string result, string startMarker, string endMarker, StringComparison comparison)
        {
            result = null;
            int start = source.IndexOf(startMarker, comparison);
            if (start < 0)
                return false;
            start += startMarker.Length;
            int end = source.IndexOf(endMarker, start, comparison);
            if (end < 0)
                return false;
            result = source.Substring(start, end - start);
            return true;
        }
    }
}
