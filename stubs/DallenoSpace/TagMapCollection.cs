// Stand-in for the DallenoSpace tag map (TagMapCollection), which can't be had here: tags and their
// string values, as PdbTableEditor and its controller use them.
using System.Collections.Generic;

namespace DallenoSpace
{
    /// <summary>
    /// One tag of a <see cref="TagMapCollection"/>: holds the tag's value.
    /// </summary>
    public class TagMapEntry
    {
        public string m_sValue { get; set; } = "";
    }

    /// <summary>
    /// Tags by name, each with a string value.
    /// </summary>
    public class TagMapCollection
    {
        private readonly Dictionary<string, TagMapEntry> m_Tags = new Dictionary<string, TagMapEntry>();

        /// <summary>
        /// Returns the tag's entry; a missing tag is added when <paramref name="create"/> is set, else null.
        /// </summary>
        public TagMapEntry FindTag(string tag, bool create)
        {
            if (!m_Tags.TryGetValue(tag, out TagMapEntry entry) && create)
            {
                entry = new TagMapEntry();
                m_Tags.Add(tag, entry);
            }
            return entry;
        }

        /// <summary>
        /// The tag's value, or "" when the tag is missing.
        /// </summary>
        public string GetStrVar(string tag)
        {
            return FindTag(tag, false)?.m_sValue ?? "";
        }

        /// <summary>
        /// Sets the tag's value, adding the tag when missing.
        /// </summary>
        public void SetStrVar(string tag, string value)
        {
            FindTag(tag, true).m_sValue = value;
        }
    }
}
