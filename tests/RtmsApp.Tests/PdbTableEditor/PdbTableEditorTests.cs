using DallenoSpace;
using Xunit;

namespace RtmsApp.Tests.PdbTableEditor
{
    // PdbTableEditorController.ParseScript and BuildScript can't run under Mono: the controller's static fields
    // include the editor window, so the class does not load.
    public class PdbTableEditorTests
    {
        [Fact]
        public void PdbTableDef_RecordReadsAndWritesEveryField()
        {
            const string record = "1,LABEL,80,MAROON,WHITE,CENTER,Volts, phase A";
            PdbTableDef field = new PdbTableDef(record);

            Assert.True(field.m_bNewRow);
            Assert.True(field.IsLabel());
            Assert.Equal("80", field.m_WidthSTR);
            Assert.Equal("CENTER", field._Justification);
            Assert.Equal("Volts, phase A", field.m_Label);
            Assert.Equal(record, field.ToString());
        }
    }
}
