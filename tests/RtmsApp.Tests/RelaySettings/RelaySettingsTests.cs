using System.Collections.Generic;
using System.IO;
using RtmsApp.RelaySettings;
using Xunit;

namespace RtmsApp.Tests.RelaySettings
{
    public class RelaySettingsTests
    {
        private class Notifier : NotifyPropertyChanged
        {
            private string name;
            public string Name
            {
                get { return name; }
                set { SetField(ref name, value, onChanged: () => Changes.Add("changed:" + name)); }
            }
            public List<string> Changes = new List<string>();
        }

        [Fact]
        public void SetField_NotifiesOnlyOnChangeThenRunsOnChanged()
        {
            Notifier notifier = new Notifier();
            notifier.PropertyChanged += (sender, e) => notifier.Changes.Add(e.PropertyName);

            notifier.Name = "A";
            notifier.Name = "A";

            Assert.Equal(new[] { "Name", "changed:A" }, notifier.Changes);
        }

        [Fact]
        public void Csv_QuotedFieldsSurviveReadAndWrite()
        {
            const string text = "Folders,Name,Value,Units,InReport,IsEditable\r\n\"Group 1|Zone 1, Phase\",\"Pickup \"\"A\"\"\",\"1,5\",A,1,0\r\n";
            string fileName = Path.GetTempFileName();
            File.WriteAllText(fileName, text);

            RelaySetting setting = Assert.Single(RelaySetting.ReadCsv(fileName));
            Assert.Equal(("Group 1|Zone 1, Phase", "Pickup \"A\"", "1,5", "A", true, false),
                (setting.Folders, setting.Name, setting.Value, setting.Units, setting.InReport, setting.IsEditable));

            RelaySetting.WriteCsv(fileName, new[] { setting });
            Assert.Equal(text, File.ReadAllText(fileName));
        }
    }
}
