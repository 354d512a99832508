/*
 * Checks that TemplateLibraryData.Load reads two XML template lists, the installed one and then
 * the user's, into one list of names, paths and descriptions. A file that cannot be found adds
 * nothing and does not stop the other file from being read.
 */
using System.IO;
using System.Linq;
using RtmsApp.TemplateLibrary;
using Xunit;

namespace RtmsApp.Tests.TemplateLibrary
{
    public class TemplateLibraryDataTests
    {
        /// <summary>
        /// Each test writes its XML to a new temporary file and passes that path to Load.
        /// </summary>
        private static string WriteLibrary(string xml)
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, xml);
            return path;
        }

        [Fact]
        public void Load_ListsInstalledThenUserTemplates()
        {
            string installed = WriteLibrary("<TemplateLibrary><Template Name=\"A\" Path=\"a.rtf\" Description=\"first\"/><Template Name=\"B\" Path=\"b.rtf\"/></TemplateLibrary>");
            string user = WriteLibrary("<TemplateLibrary><Template Name=\"U\" Path=\"u.rtf\" Description=\"mine\"/></TemplateLibrary>");

            var items = TemplateLibraryData.Load(installed, user);

            // The installed templates come first in file order, followed by the user's.
            Assert.Equal(new[] { "A", "B", "U" }, items.Select(i => i.Name));
            Assert.Equal("u.rtf", items[2].Path);
            Assert.Equal("mine", items[2].Description);
            // A template without a Description attribute gets an empty string, not null.
            Assert.Equal("", items[1].Description);
        }

        [Fact]
        public void Load_MissingFileGivesNothing()
        {
            string user = WriteLibrary("<TemplateLibrary><Template Name=\"U\" Path=\"u.rtf\"/></TemplateLibrary>");

            // A missing installed file and an empty user path together give an empty list.
            Assert.Empty(TemplateLibraryData.Load(Path.Combine(Path.GetTempPath(), "no-such-library.xml"), ""));
            // When the installed file is missing, the user file is still read.
            Assert.Single(TemplateLibraryData.Load(Path.Combine(Path.GetTempPath(), "no-such-library.xml"), user));
        }
    }
}
