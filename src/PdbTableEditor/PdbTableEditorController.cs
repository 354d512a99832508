using DallenoSpace;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows;

namespace RtmsApp.PdbTableEditor
{
    public  class  PdbTableEditorController
	{
        /// <summary>
        /// State is static, so there is only one editor window and one set of script parts, and
        /// each ShowWindow overwrites the parts.
        /// </summary>
        private static PdbTableEditor _pdbTableEditorMainWnd = null;
		private static string _ScriptPreLayout = "";
		private static string _ScriptPostLayout = "";
		private static string _ScriptLineSuffix = "";
        private static TagMapCollection _tagMap = new TagMapCollection();
        public PdbTableEditorController()
		{
        }
        public void DeleteMainWindow() 
        {
            // The handler is detached so that a window dropped here no longer rebuilds the script
            // when it is hidden.
            if (_pdbTableEditorMainWnd != null)
                _pdbTableEditorMainWnd.IsVisibleChanged -= _pdbTableEditorMainWnd_IsVisibleChanged;
            _pdbTableEditorMainWnd = null;
        }

        public void ShowWindow(string Script) 
        {
			var parts = ParseScript(Script);

			_ScriptPreLayout = parts.PreLayout;
			string layoutScript  = parts.LayoutContent;
			_ScriptPostLayout = parts.PostLayout;
			_ScriptLineSuffix = parts.LineSuffix;

			// The tag is written before the window loads, because both the constructor and
			// LoadFromTag read "TableLayout" from this map.
			_tagMap.SetStrVar("TableLayout", layoutScript);
              if (_pdbTableEditorMainWnd == null)
            {
                _pdbTableEditorMainWnd = new PdbTableEditor(_tagMap, "TableLayout", layoutScript);
                _pdbTableEditorMainWnd.IsVisibleChanged += _pdbTableEditorMainWnd_IsVisibleChanged;
            }
            // A reused window must reload here, since the constructor's load only ran for the
            // first script.
            _pdbTableEditorMainWnd.LoadFromTag();
            // Setting Topmost and then clearing it brings the window to the front without keeping
            // it above other windows.
            _pdbTableEditorMainWnd.Topmost = true;
            _pdbTableEditorMainWnd.Show();
            _pdbTableEditorMainWnd.Focus();
            _pdbTableEditorMainWnd.Topmost = false;
            _pdbTableEditorMainWnd.Refresh();
        }
        private void _pdbTableEditorMainWnd_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Every hide, whether from OK, Cancel or Closing, sends the rebuilt script to the
            // driver.
            if ((bool)e.NewValue == false)
                HideWindow();
        }
        public static void HideWindow() 
        {
            // Hiding a visible window calls back here through IsVisibleChanged, which tells the
            // driver once.
            if (_pdbTableEditorMainWnd != null && _pdbTableEditorMainWnd.IsVisible) { _pdbTableEditorMainWnd.Hide(); return; }

            _pdbTableEditorMainWnd?.Hide();
            string newText = BuildScript();
            App.Driver.PdbTableEditor_OnHideWindow(newText);
        }

        private static string BuildScript()
        {
            // This reads the tag, which SaveToTag changes only on OK or a confirmed save. Without
            // that, the text parsed in ShowWindow is rebuilt.
            var rawData = _tagMap.GetStrVar("TableLayout");           // may contain embedded \r

            string nl = "\r\n";  // Always produce CRLF in output

            if (_ScriptPreLayout == null)
                _ScriptPreLayout = "";
            if (_ScriptLineSuffix == null)
                _ScriptLineSuffix = "";
            if (_ScriptPostLayout == null)
                _ScriptPostLayout = "";

            // If suffix is blank, we're rebuilding from a deleted script.
            // Provide a minimal pre-layout (lf assignment) and " & lf & _" line suffixes.
            if (string.IsNullOrWhiteSpace(_ScriptLineSuffix))
            {
                if (!string.IsNullOrWhiteSpace(_ScriptPreLayout)) _ScriptPreLayout += nl;
                _ScriptPreLayout += "lf = Chr(10) & Chr(11)" + nl; // assignment only
                _ScriptLineSuffix = " & lf & _";
            }

            // These lines are added only when missing, so rebuilding a script that already has
            // them does not repeat them.
            if (!_ScriptPostLayout.Contains("Prefix__TableDef"))
                _ScriptPostLayout += nl + ".Prefix__TableDef = layout";

            if (!_ScriptPostLayout.Contains("Prefix__Visible"))
                _ScriptPostLayout += nl + ".Prefix__Visible = true";
            // Normalize layout to LF for processing, then convert back

            rawData = rawData.Replace("\r\n", "\n").Replace('\r', '\n');   // normalize to LF

            // Each newline becomes a closing quote, the suffix, CRLF and an indented opening
            // quote. For example, "a\nb" with suffix " & lf & _" gives "a" & lf & _ on one line
            // and "b" on the next.
            rawData = rawData.Replace("\r\n", "\n").Replace('\r', '\n')
                         .Replace("\n", "\"" + _ScriptLineSuffix + "\r\n    \"");
            // Final: CRLF everywhere
            return $"{_ScriptPreLayout}layout = _\r\n    \"{rawData}\"\r\n{_ScriptPostLayout}";
        }


        /// <summary>
        /// Extracts the layout script portion.
        /// For scripts like:
        ///   <pre>
        ///   lf = Chr(10) & Chr(11)
        ///   layout = "line1\"" & lf & _
        ///      js "line2" & lf & _
        ///      "line3"
        ///   <post>
        /// Returns item1 = <pre> (inclusive), item2 = "line1\\n" + "js line2" + "\\nline3", item3 = rest of the script after item1.
        /// </summary>
        public static (string PreLayout, string LayoutContent, string PostLayout, string LineSuffix) ParseScript(string script)
        {
            if (script == null)
                return (string.Empty, string.Empty, string.Empty, string.Empty);

            // Normalize line endings so everything is predictable.
            string normalized = script.Replace("\r\n", "\n").Replace('\r', '\n');

            // Locate the first "layout =" token (ignoring leading whitespace).
            Match assignmentMatch = Regex.Match(
                normalized,
                @"(?im)^(\s*)layout\s*=\s*",
                RegexOptions.Multiline);

            // This early return gives the script back unnormalized, with its original line
            // endings.
            if (!assignmentMatch.Success)
            {
                // No layout assignment found; return whole script as pre and empty rest.
                return (script, string.Empty, string.Empty, string.Empty);
            }

            // Determine where the "<pre>" portion ends. We treat everything before the start of the assignment line as pre.
            int assignmentIndex = assignmentMatch.Index;

            // Because \s in the pattern can span newlines, the match may start on an earlier blank
            // line. Backing up to that line's start keeps the whole assignment out of pre-layout.
            int lineStart = normalized.LastIndexOf('\n', Math.Max(0, assignmentMatch.Index));
            if (lineStart >= 0)
                assignmentIndex = lineStart + 1; // include preceding blank lines

            int preEndIndex = assignmentIndex;                  // first index of layout assignment token
            string preLayout = normalized.Substring(0, preEndIndex);    // <pre>

            // Walk subsequent lines looking for concat lines until a line that does not end with the concat marker.
            string remainder = normalized.Substring(preEndIndex);
            string[] lines = remainder.Split('\n');

            var fragments = new List<string>();
            string lineSuffix = string.Empty;
            // Each line adds its length plus one for the removed '\n'. The last line has no
            // separator, so the total can overshoot by one, which the bodyStart check below
            // absorbs.
            int charsConsumed = 0;
            bool foundTermination = false;

            for (int i = 0; i < lines.Length; i++)
            {
                string rawLine = lines[i];
                charsConsumed += rawLine.Length + 1; // include newline separator

                if (string.IsNullOrWhiteSpace(rawLine))
                    continue; // ignore blank lines

                // Extract the quoted fragment.
                Match quoteMatch = Regex.Match(rawLine, "\"(.*?)\"");
                if (quoteMatch.Success)
                {
                    string fragment = quoteMatch.Groups[1].Value;
                    fragments.Add(fragment);

                    // Capture trailing text after the quote on the first fragment line (e.g., ' & lf & _').
                    if (lineSuffix.Length == 0)
                    {
                        int suffixStart = quoteMatch.Index + quoteMatch.Length;
                        if (suffixStart < rawLine.Length)
                            lineSuffix = rawLine.Substring(suffixStart);
                    }
                }

                string trimmed = rawLine.TrimEnd();
                // The first non-blank line not ending in "_" closes the layout, whether or not it
                // had a quoted fragment.
                if (!trimmed.EndsWith("_"))
                {
                    // Found the final construct line.
                    foundTermination = true;
                    break;
                }
            }

            int bodyStart = preEndIndex + charsConsumed;
            string layoutContent = string.Join("\n", fragments);
            // If no line ever ends the layout, there is no post-layout at all.
            string postScript = foundTermination && bodyStart < normalized.Length
                ? normalized.Substring(bodyStart)
                : string.Empty;

            // CRLF is restored only when the input contained one. In that case every part, the
            // suffix included, gets CRLF.
            if (script.Contains("\r\n"))
            {
                // Restore original newlines for callers.
                preLayout = preLayout.Replace("\n", "\r\n");
                layoutContent = layoutContent.Replace("\n", "\r\n");
                postScript = postScript.Replace("\n", "\r\n");
                lineSuffix = lineSuffix.Replace("\n", "\r\n");
            }

            return (preLayout, layoutContent, postScript, lineSuffix);
        }
    }
}
