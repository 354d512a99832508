using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace RtmsApp.TemplateLibrary
{
    /// <summary>
    /// Lists the templates of the installed and user libraries and lets the user pick one.
    /// </summary>
    public partial class TemplateLibraryWindow : Window
    {
        /// <summary>
        /// Path of the template chosen with OK or a double-click; "" after Cancel or close
        /// </summary>
        public string SelectedTemplatePath { get; private set; } = "";

        public TemplateLibraryWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Show these templates (none when null), with nothing selected.
        /// </summary>
        public void SetTemplates(List<TemplateLibraryItem> templates)
        {
            SelectedTemplatePath = "";
            TemplateList.ItemsSource = templates;
            TemplateList.SelectedItem = null;
        }

        private void Choose()
        {
            if (TemplateList.SelectedItem is TemplateLibraryItem item)
            {
                SelectedTemplatePath = item.Path;
                Hide();
            }
        }

        private void Ok_Click(object sender, RoutedEventArgs e) => Choose();

        private void TemplateList_MouseDoubleClick(object sender, MouseButtonEventArgs e) => Choose();

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            SelectedTemplatePath = "";
            Hide();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            SelectedTemplatePath = "";
            // Under explicit shutdown the window is hidden rather than closed, so it can be shown again.
            if (Application.Current.ShutdownMode == ShutdownMode.OnExplicitShutdown)
            {
                e.Cancel = true;
                Hide();
            }
        }
    }
}
