/*
 * Checks that RelaySetting.ReadCsv and WriteCsv handle quoted CSV fields, both when reading and
 * when writing. The fields hold commas, a "|" and doubled quotes. Writing the setting back must
 * give the original text exactly, with the same header and line endings.
 */
using System.IO;
using RtmsApp.RelaySettings;
using Xunit;

namespace RtmsApp.Tests.RelaySettings
{
    public class RelaySettingsTests
    {
        [Fact]
        public void Csv_QuotedFieldsSurviveReadAndWrite()
        {
            const string text = "Folders,Name,Value,Units,InReport,IsEditable\r\n\"Group 1|Zone 1, Phase\",\"Pickup \"\"A\"\"\",\"1,5\",A,1,0\r\n";
            string fileName = Path.GetTempFileName();
            File.WriteAllText(fileName, text);

            RelaySetting setting = Assert.Single(RelaySetting.ReadCsv(fileName));
            // The flags 1 and 0 read as true and false, and the quotes around fields and the
            // doubled quotes inside them are removed.
            Assert.Equal(("Group 1|Zone 1, Phase", "Pickup \"A\"", "1,5", "A", true, false),
                (setting.Folders, setting.Name, setting.Value, setting.Units, setting.InReport, setting.IsEditable));

            RelaySetting.WriteCsv(fileName, new[] { setting });
            // The whole file is compared, including the quoting of fields and the final CRLF.
            Assert.Equal(text, File.ReadAllText(fileName));
        }
    }
}
