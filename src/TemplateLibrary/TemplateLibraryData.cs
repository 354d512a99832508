using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace RtmsApp.TemplateLibrary
{
    /// <summary>
    /// One RTF template of a template library file
    /// </summary>
    public class TemplateLibraryItem
    {
        /// <summary>
        /// Name shown in the list
        /// </summary>
        public string Name { get; set; } = "";

        /// <summary>
        /// Full path of the RTF template, handed to the driver when the template is chosen
        /// </summary>
        public string Path { get; set; } = "";

        /// <summary>
        /// Text shown in the details display
        /// </summary>
        public string Description { get; set; } = "";

        public override string ToString() => Name;
    }

    /// <summary>
    /// Reads the template library .xml files. Each file holds
    /// <c>&lt;TemplateLibrary&gt;&lt;Template Name="..." Path="..." Description="..."/&gt;...&lt;/TemplateLibrary&gt;</c>.
    /// </summary>
    public static class TemplateLibraryData
    {
        /// <summary>
        /// Reads the templates of each file in turn (installed library first, then the user's). A file that
        /// does not exist adds nothing.
        /// </summary>
        /// <param name="libraryPaths">Full paths of the library .xml files</param>
        /// <returns>The templates in file order</returns>
        public static List<TemplateLibraryItem> Load(params string[] libraryPaths)
        {
            var items = new List<TemplateLibraryItem>();
            foreach (string libraryPath in libraryPaths)
            {
                if (string.IsNullOrEmpty(libraryPath) || !File.Exists(libraryPath))
                    continue;

                items.AddRange(XDocument.Load(libraryPath).Descendants("Template").Select(t => new TemplateLibraryItem
                {
                    Name = (string)t.Attribute("Name") ?? "",
                    Path = (string)t.Attribute("Path") ?? "",
                    Description = (string)t.Attribute("Description") ?? "",
                }));
            }
            return items;
        }
    }
}
