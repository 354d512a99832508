// Stand-in for the DallenoSpace value lists (FieldTypeValues, JustificationValues, ColorValues), which
// can't be had here: the texts a picker shows for a table field's type, justification and colours, and
// the codes a field record stores for them.
using System.Collections.Generic;

namespace DallenoSpace.dxc
{
    internal static class ValueList
    {
        /// <summary>
        /// The code stored for a shown text; a text not in the list is returned as it is.
        /// </summary>
        internal static string Lookup(List<string> shownTexts, string[] codes, string shown)
        {
            int index = shownTexts.IndexOf(shown);
            return index < 0 ? shown : codes[index];
        }
    }

    public static class FieldTypeValues
    {
        private static readonly string[] Codes = { "LABEL", "TEXT", "NUMBER", "DIVIDER" };
        public static List<string> TransList { get; } = new List<string> { "Label", "Text", "Number", "Divider" };

        public static string Lookup(string shown)
        {
            return ValueList.Lookup(TransList, Codes, shown);
        }
    }

    public static class JustificationValues
    {
        private static readonly string[] Codes = { "LEFT", "CENTER", "RIGHT" };
        public static List<string> TransList { get; } = new List<string> { "Left", "Center", "Right" };

        public static string Lookup(string shown)
        {
            return ValueList.Lookup(TransList, Codes, shown);
        }
    }

    public static class ColorValues
    {
        private static readonly string[] Codes = { "WHITE", "BLACK", "TRANSPARENT", "MAROON", "RED", "GREEN", "BLUE", "YELLOW", "GRAY" };
        public static List<string> TransList { get; } = new List<string> { "White", "Black", "Transparent", "Maroon", "Red", "Green", "Blue", "Yellow", "Gray" };

        public static string Lookup(string shown)
        {
            return ValueList.Lookup(TransList, Codes, shown);
        }
    }
}
