using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace RtmsApp.RelaySettings
{
    /// <summary>
    /// A relay setting as the settings CSV file holds it: one line per setting,
    /// "Folders,Name,Value,Units,InReport,IsEditable", after a header line. Folders is the setting's folder
    /// path joined with "|" (as <see cref="SettingTreeItem.GetFolders"/> gives it); the two flags are "1" or "0".
    /// A folder with no settings and no child folders is a line with its path and an empty name.
    /// </summary>
    public class RelaySetting
    {
        private const string CsvHeader = "Folders,Name,Value,Units,InReport,IsEditable";

        public string Folders { get; set; } = "";
        public string Name { get; set; } = "";
        public string Value { get; set; } = "";
        public string Units { get; set; } = "";
        /// <summary>
        /// The setting is shown in the report.
        /// </summary>
        public bool InReport { get; set; }
        /// <summary>
        /// The setting's value may be changed.
        /// </summary>
        public bool IsEditable { get; set; }

        public RelaySetting(RelaySetting src)
        {
            Folders = src.Folders;
            Name = src.Name;
            Value = src.Value;
            Units = src.Units;
            InReport = src.InReport;
            IsEditable = src.IsEditable;
        }

        /// <summary>
        /// The line that keeps an empty folder.
        /// </summary>
        public RelaySetting(string folders)
        {
            Folders = folders;
        }

        private RelaySetting(List<string> fields)
        {
            Folders = fields[0];
            Name = fields[1];
            Value = fields[2];
            Units = fields[3];
            InReport = fields[4] == "1";
            IsEditable = fields[5] == "1";
        }

        /// <summary>
        /// Reads the settings of a CSV file; a missing file holds none. A quoted field may hold commas, line
        /// breaks and doubled quotes.
        /// </summary>
        public static List<RelaySetting> ReadCsv(string fileName)
        {
            List<RelaySetting> settings = new List<RelaySetting>();
            if (!File.Exists(fileName))
                return settings;
            string text = File.ReadAllText(fileName);
            List<string> fields = new List<string>();
            StringBuilder field = new StringBuilder();
            bool bQuoted = false;
            bool bHeader = true;
            // One more pass than there are characters ends the last line.
            for (int i = 0; i <= text.Length; i++)
            {
                char c = i < text.Length ? text[i] : '\n';
                if (bQuoted)
                {
                    if (c != '"')
                        field.Append(c);
                    else if (i + 1 < text.Length && text[i + 1] == '"')
                        field.Append(text[++i]);
                    else
                        bQuoted = false;
                }
                else if (c == '"')
                    bQuoted = true;
                else if (c == ',' || c == '\n')
                {
                    fields.Add(field.ToString());
                    field.Clear();
                    if (c == '\n')
                    {
                        // The header and blank lines hold no setting.
                        if (!bHeader && fields.Count > 1)
                            settings.Add(new RelaySetting(fields));
                        bHeader = false;
                        fields.Clear();
                    }
                }
                else if (c != '\r')
                    field.Append(c);
            }
            return settings;
        }

        /// <summary>
        /// Writes the settings to a CSV file, quoting the fields that hold a comma, a quote or a line break.
        /// </summary>
        public static void WriteCsv(string fileName, IEnumerable<RelaySetting> settings)
        {
            StringBuilder text = new StringBuilder(CsvHeader + "\r\n");
            foreach (RelaySetting setting in settings)
            {
                string[] fields = { setting.Folders, setting.Name, setting.Value, setting.Units, setting.InReport ? "1" : "0", setting.IsEditable ? "1" : "0" };
                text.Append(string.Join(",", fields.Select(field => field.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0 ? field : "\"" + field.Replace("\"", "\"\"") + "\""))).Append("\r\n");
            }
            File.WriteAllText(fileName, text.ToString());
        }
    }
}
