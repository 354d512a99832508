// Stand-in for the DallenoSpace table definition (PdbTable, PdbTableDef), which can't be had here: the
// fields of a table layout and the one-line record text each field is read from and written to.
using System.Collections.Generic;

namespace DallenoSpace
{
    /// <summary>
    /// The fields of a table layout, in order, and the spacing between its rows.
    /// </summary>
    public class PdbTable : List<PdbTableDef>
    {
        public int RowSpacing { get; set; }
    }

    /// <summary>
    /// One field of a table layout. Its record is "NewRow,Type,Width,Background,Foreground,Justification,Label"
    /// with NewRow "1" or "0", e.g. "1,TEXT,100,WHITE,BLACK,LEFT,Name"; the label comes last, so it may hold commas.
    /// </summary>
    public class PdbTableDef
    {
        public bool m_bNewRow { get; set; }
        public string m_BaseFieldType { get; set; } = "TEXT";
        public string m_Label { get; set; } = "";
        public string m_WidthSTR { get; set; } = "100";
        public string _BgColor { get; set; } = "WHITE";
        public string _FgColor { get; set; } = "BLACK";
        public string _Justification { get; set; } = "LEFT";
        /// <summary>
        /// The row the field is shown on, counted from 0; set when the table is laid out.
        /// </summary>
        public int m_Row { get; set; }

        public PdbTableDef()
        {
        }

        /// <summary>
        /// Reads a field from its record; fields missing at the end of the record keep their defaults.
        /// </summary>
        public PdbTableDef(string record)
        {
            string[] fields = record.Split(new[] { ',' }, 7);
            string Field(int index, string defaultValue) => index < fields.Length ? fields[index].Trim() : defaultValue;
            m_bNewRow = Field(0, "0") == "1";
            m_BaseFieldType = Field(1, m_BaseFieldType);
            m_WidthSTR = Field(2, m_WidthSTR);
            _BgColor = Field(3, _BgColor);
            _FgColor = Field(4, _FgColor);
            _Justification = Field(5, _Justification);
            m_Label = fields.Length > 6 ? fields[6] : m_Label;
        }

        public bool IsDivider()
        {
            return m_BaseFieldType == "DIVIDER";
        }

        public bool IsLabel()
        {
            return m_BaseFieldType == "LABEL";
        }

        /// <summary>
        /// The field's record.
        /// </summary>
        public override string ToString()
        {
            return $"{(m_bNewRow ? "1" : "0")},{m_BaseFieldType},{m_WidthSTR},{_BgColor},{_FgColor},{_Justification},{m_Label}";
        }
    }
}
