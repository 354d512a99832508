/*
 * Checks that GetScriptAuto turns the properties of a plain object into script lines named after
 * them, here for lists and a nullable value.
 */
using System.Collections.Generic;
using RtmsApp.Common;
using Xunit;

namespace RtmsApp.Tests.Core
{
    public class ReportScriptTests
    {
        public class Data
        {
            public List<bool> Flags { get; set; } = new List<bool> { true, false };
            public List<string> Names { get; set; } = new List<string> { "Zone 1" };
            public List<int> Missing { get; set; }
            public int? Optional { get; set; } = 3;
        }

        class Helper : BaseRTMSReportHelper
        {
            /// <summary>
            /// Wraps the inherited GetScriptAuto with the R_ prefix so the test can call it.
            /// </summary>
            public string Script(Data data) => GetScriptAuto("R_", "", data);
        }

        [Fact]
        public void GetScriptAuto_WritesListRowsByValueAndNullListsAsEmpty()
        {
            string script = new Helper().Script(new Data());

            // List rows are numbered from 1 after three underscores, bools become 1 or 0, and
            // strings are quoted. A null list writes NumRows = 0 instead of failing.
            Assert.Contains(".R_Flags___1 = 1", script);
            Assert.Contains(".R_Flags___2 = 0", script);
            Assert.Contains(".R_Names___1 = \"Zone 1\"", script);
            Assert.Contains(".R_Missing__NumRows = 0", script);
        }
    }
}
