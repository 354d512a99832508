using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace RtmsApp.RelaySettings
{
    /// <summary>
    /// Shows the relay settings of a CSV file as a folder tree and the settings of the selected folder, and writes
    /// them back to the file whenever the window is hidden.
    /// </summary>
    public partial class SettingsViewWindow : Window
    {
        /// <summary>
        /// Global edit flag, set with the Edit box: the tree and the settings accept edits only while it is set.
        /// </summary>
        public static bool m_bEdit = false;
        /// <summary>
        /// Every setting of the selected folder is editable, so the folder may be copied, deleted and given
        /// child folders.
        /// </summary>
        public bool m_bGroupEditAllowed = false;
        public string m_FileName;
        /// <summary>
        /// The top-level folders.
        /// </summary>
        public TreeItems SettingsData { get; } = new TreeItems();

        public SettingsViewWindow(string CsvFileName)
        {
            InitializeComponent();
            EditCheckBox.IsChecked = m_bEdit;
            SettingsTree.m_ParentWindow = this;
            SettingsTree.treeView.ItemsSource = SettingsData;
            foreach (RelaySetting Setting in RelaySetting.ReadCsv(CsvFileName))
            {
                // A line with no setting name holds only its folder.
                SettingTreeItem Folder = GetFolder(Setting.Folders);
                if (Setting.Name.Length > 0)
                    Folder.m_Settings.Add(Setting);
            }
        }

        /// <summary>
        /// The folder of a "|"-joined path, made with its parents where missing.
        /// </summary>
        private SettingTreeItem GetFolder(string Folders)
        {
            SettingTreeItem Folder = null;
            foreach (string Name in Folders.Split('|'))
            {
                TreeItems Items = Folder == null ? SettingsData : Folder.Items;
                SettingTreeItem Child = Items.FirstOrDefault(Item => Item.Name == Name);
                if (Child == null)
                {
                    Child = new SettingTreeItem(Name);
                    Items.Add(Child, Folder);
                }
                Folder = Child;
            }
            return Folder;
        }

        /// <summary>
        /// The settings of the folders and their children, each given its folder's current path; an empty folder
        /// gives a line with only its path.
        /// </summary>
        private IEnumerable<RelaySetting> GetSettings(TreeItems Items)
        {
            foreach (SettingTreeItem Folder in Items)
            {
                string Folders = Folder.GetFolders();
                // A folder with neither settings nor child folders is written as a line of its own, so it is kept.
                if (Folder.m_Settings.Count == 0 && Folder.Items.Count == 0)
                    yield return new RelaySetting(Folders);
                foreach (RelaySetting Setting in Folder.m_Settings)
                {
                    Setting.Folders = Folders;
                    yield return Setting;
                }
                foreach (RelaySetting Setting in GetSettings(Folder.Items))
                    yield return Setting;
            }
        }

        public SettingTreeItem GetFirstItem()
        {
            return SettingsData.FirstOrDefault();
        }

        /// <summary>
        /// Shows the settings of the selected folder.
        /// </summary>
        public void Refresh()
        {
            SettingTreeItem Folder = SettingsTree.GetSelectedItem();
            m_bGroupEditAllowed = Folder != null && Folder.IsEditable();
            SettingsGrid.ItemsSource = Folder?.m_Settings;
        }

        public void OnSelectSetting(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            Refresh();
        }

        private void OnEdit_Click(object sender, RoutedEventArgs e)
        {
            m_bEdit = EditCheckBox.IsChecked == true;
        }

        private void SettingsGrid_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            // Only editable settings take a new value.
            e.Cancel = !m_bEdit || (e.Column == ValueColumn && !((RelaySetting)e.Row.Item).IsEditable);
        }

        private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Hooked before the controller's handler, so the file is written before the driver is told.
            if (!IsVisible)
                RelaySetting.WriteCsv(m_FileName, GetSettings(SettingsData));
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Under explicit shutdown the window is hidden rather than closed, so hiding writes the file and tells
            // the driver.
            if (Application.Current.ShutdownMode == ShutdownMode.OnExplicitShutdown)
            {
                e.Cancel = true;
                Hide();
            }
        }
    }
}
