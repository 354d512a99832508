using System;
using System.Windows;

namespace RtmsApp.TemplateLibrary
{
    /// <summary>
    /// Shows the Template Library window for the driver and hands the chosen RTF template back to it.
    /// </summary>
    public class TemplateLibraryController
    {
        /// <summary>
        /// The one Template Library window, created on the first ShowWindow
        /// </summary>
        private static TemplateLibraryWindow _templateLibraryMainWnd = null;

        /// <summary>
        /// Fill the window with the templates of both library files and show it.
        /// </summary>
        /// <param name="installedPath">Full path to installed template library .xml file.</param>
        /// <param name="userPath">Full path to the user template library xml file.</param>
        public void ShowWindow(string installedPath, string userPath)
        {
            if (_templateLibraryMainWnd == null)
            {
                _templateLibraryMainWnd = new TemplateLibraryWindow();
                _templateLibraryMainWnd.IsVisibleChanged += _templateLibraryMainWnd_IsVisibleChanged;
                _templateLibraryMainWnd.Closed += (s, e) => _templateLibraryMainWnd = null;
            }
            _templateLibraryMainWnd.SetTemplates(TemplateLibraryData.Load(installedPath, userPath));
            // Setting Topmost and then clearing it brings the window to the front without keeping
            // it above other windows.
            _templateLibraryMainWnd.Topmost = true;
            _templateLibraryMainWnd.Show();
            _templateLibraryMainWnd.Focus();
            _templateLibraryMainWnd.Topmost = false;
        }

        /// <summary>
        /// Clear the window's list box and template details display.
        /// </summary>
        public void ClearLists()
        {
            _templateLibraryMainWnd?.SetTemplates(null);
        }

        private void _templateLibraryMainWnd_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!Convert.ToBoolean(e.NewValue))
                HideWindow();
        }

        /// <summary>
        /// Hide the window and tell the driver which template was chosen ("" when none was).
        /// </summary>
        public static void HideWindow()
        {
            _templateLibraryMainWnd?.Hide();
            App.Driver.TemplateLibrary_OnHideWindow(_templateLibraryMainWnd?.SelectedTemplatePath ?? "");
        }
    }
}
