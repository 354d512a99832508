// Stand-in for the DallenoSpace DynamicXamlControl, which can't be had here: reads a table layout's
// definition text and shows the table plainly, one line of cells per row.
using System;
using System.Globalization;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DallenoSpace
{
    public class DynamicXamlControl : UserControl
    {
        /// <summary>
        /// The tag map handed over before the control is created. This plain stand-in shows the layout's
        /// labels only, so it reads no tag values.
        /// </summary>
        public static void SetTagMap(TagMapCollection tagMap)
        {
        }

        /// <summary>
        /// Reads a definition text: a "Spacing:n" line, then one <see cref="PdbTableDef"/> record per line.
        /// </summary>
        public PdbTable ParseFieldDefData(string data)
        {
            PdbTable table = new PdbTable();
            foreach (string line in data.Replace('\r', '\n').Split('\n'))
            {
                if (line.StartsWith("Spacing:"))
                    table.RowSpacing = int.TryParse(line.Substring("Spacing:".Length), out int spacing) ? spacing : 0;
                else if (line.Trim().Length > 0)
                    table.Add(new PdbTableDef(line));
            }
            return table;
        }

        /// <summary>
        /// Shows the table and numbers its rows: a field flagged for a new row starts one, and a divider has a row
        /// of its own.
        /// </summary>
        public void UpdateXaml(PdbTable fields)
        {
            StackPanel rows = new StackPanel();
            StackPanel row = null;
            int rowNumber = -1;
            foreach (PdbTableDef field in fields)
            {
                if (row == null || field.m_bNewRow || field.IsDivider())
                {
                    row = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, fields.RowSpacing) };
                    rows.Children.Add(row);
                    rowNumber++;
                }
                field.m_Row = rowNumber;
                bool bInput = !field.IsLabel() && !field.IsDivider();
                row.Children.Add(new Border
                {
                    Width = double.TryParse(field.m_WidthSTR, NumberStyles.Float, CultureInfo.InvariantCulture, out double width) ? width : double.NaN,
                    Background = ToBrush(field._BgColor),
                    BorderBrush = Brushes.Gray,
                    BorderThickness = new Thickness(bInput ? 1 : 0),
                    Child = new TextBlock
                    {
                        Text = field.m_Label,
                        Foreground = ToBrush(field._FgColor),
                        TextAlignment = Enum.TryParse(field._Justification, true, out TextAlignment alignment) ? alignment : TextAlignment.Left
                    }
                });
                if (field.IsDivider())
                    row = null;
            }
            Content = rows;
        }

        /// <summary>
        /// The brush of a colour name such as "MAROON"; null for an unknown name.
        /// </summary>
        private static Brush ToBrush(string color)
        {
            return typeof(Brushes).GetProperty(color, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase)?.GetValue(null) as Brush;
        }
    }
}
