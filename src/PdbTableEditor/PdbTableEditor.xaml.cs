/*
 * Lets a user edit a table layout held as text in a tag: the text is parsed into a list of field
 * definitions, shown in a DataGrid, changed through picker dialogs, and written back to the same
 * tag as text. The constructor loads from the tag, and each edit changes m_pdbFields in place and
 * then calls Refresh, which hands the fields to DynamicXaml.UpdateXaml and rebinds the window and
 * grid. Cut and Copy keep a field's text form in m_PasteRecordStr, which Paste turns back into a
 * new field. Closing, OK and Cancel decide whether SaveToTag runs and, under explicit shutdown,
 * hide the window rather than closing it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using DallenoSpace;
using DallenoSpace.dxc;

namespace RtmsApp.PdbTableEditor
{
    /// <summary>
    /// Interaction logic for PdbTableEditor.xaml
    /// </summary>
    public partial class PdbTableEditor : Window
    {
        /// <summary>
        /// Static, so it holds the tag map passed to the most recently constructed editor, not one
        /// per instance.
        /// </summary>
        public static TagMapCollection m_LocalTagMap;
        public PdbTable m_pdbFields { get; set; } = new PdbTable();
        public string m_TestIt { get; set; } = "TestIt";
        /// <summary>
        /// Every assignment calls Refresh, so setting this rebinds the grid at once.
        /// </summary>
        public string RowSpacing
        {
            get { return _rowSpacing; }
            set { _rowSpacing = value;
                Refresh();
            }
        }
        string _rowSpacing = "0";
        protected string m_FieldDefTag = "";
        String m_PasteRecordStr; 
        protected string m_FactoryDefault = "";
        /// <summary>
        /// The tag map is registered with DynamicXamlControl before InitializeComponent builds the
        /// XAML. InitializeComponent must run before LoadFromTag, because LoadFromTag ends in
        /// Refresh, which uses dataGrid.
        /// </summary>
        public PdbTableEditor(TagMapCollection tagMap, String FieldDefDataTag, string FactoryDefault)
        {
            m_FactoryDefault = FactoryDefault;
            DynamicXamlControl.SetTagMap(tagMap);
            m_LocalTagMap = tagMap;
            InitializeComponent();
            m_FieldDefTag = FieldDefDataTag;
            LoadFromTag();
        }
        public void LoadFromTag()
        {

            // If the tag is missing, the current fields and spacing stay as they are.
            var p = m_LocalTagMap.FindTag(m_FieldDefTag, false);
            if (p != null)
            {
                m_pdbFields.Clear();
                m_pdbFields = DynamicXaml.ParseFieldDefData(p.m_sValue);
                // The setter already calls Refresh, so the grid is rebuilt twice on each load.
                RowSpacing = m_pdbFields.RowSpacing.ToString();
                Refresh();
            }
        }
        /// <summary>
        /// Walks up from obj itself and returns the first node of type T, or null when the root is
        /// passed without a match or when obj is null.
        /// </summary>
        private T FindVisualParent<T>(DependencyObject obj) where T : DependencyObject
        {
            while (obj != null && !(obj is T))
                obj = VisualTreeHelper.GetParent(obj);
            return obj as T;
        }
        /// <summary>
        /// Focusing the clicked cell makes it current before any right-click handling that follows.
        /// </summary>
        private void DataGrid_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Ensure the right button is pressed
            if (e.RightButton == MouseButtonState.Pressed)
            {
                // Find the ancestor DataGridCell in the visual tree
                var cell = FindAncestor<DataGridCell>((DependencyObject)e.OriginalSource);
                if (cell != null)
                {
                    // Set focus to the DataGridCell
                    cell.Focus();
                }
            }
        }
        /// <summary>
        /// Depth-first search that returns the first descendant of type T in pre-order, or null if
        /// none exists.
        /// </summary>
        private T FindVisualChild<T>(DependencyObject parent) where T : DependencyObject
        {
            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childrenCount; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is T)
                {
                    return (T)child;
                }
                var foundChild = FindVisualChild<T>(child);
                if (foundChild != null)
                {
                    return foundChild;
                }
            }
            return null;
        }
        /// <summary>
        /// The DataGrid normally pushes the edited text to the source only after this event.
        /// UpdateSource forces it first, so the Refresh below, which resets ItemsSource, rebinds to
        /// the new value.
        /// </summary>
        private void CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            if (e.EditAction == DataGridEditAction.Commit)
            {
                // Explicitly update the binding to ensure the DataGrid is updated
                var textBox = e.EditingElement as TextBox;
                var bindingExpression = textBox?.GetBindingExpression(TextBox.TextProperty);
                if (bindingExpression != null)
                    bindingExpression.UpdateSource();

                // Refresh the DataGrid
                Refresh();
            }
        }
        /// <summary>
        /// Unlike FindVisualParent, this starts by testing current itself and expects a non-null
        /// start.
        /// </summary>
        private static T FindAncestor<T>(DependencyObject current) where T : DependencyObject
        {
            do
            {
                if (current is T)
                {
                    return (T)current;
                }
                current = VisualTreeHelper.GetParent(current);
            }
            while (current != null);
            return null;
        }

        /// <summary>
        /// The menu is built from localized resource strings, and the choice is matched against
        /// those same strings, so each label must be distinct. Paste is offered only once Cut or
        /// Copy has filled m_PasteRecordStr.
        /// </summary>
        private void OnOptions_Click(object sender, MouseButtonEventArgs e)
        {
            var fieldDef = (sender as Label).DataContext as PdbTableDef;
            List<string> items = new List<string>() { Properties.Resources.New, Properties.Resources.Cut, Properties.Resources.Copy };
            if (m_PasteRecordStr != null)
                items.Add(Properties.Resources.Paste);
            items.Add(Properties.Resources.Insert);
            items.Add(Properties.Resources.InsertDivider);
            items.Add(Properties.Resources.Delete);
            items.Add(Properties.Resources.DuplicateField);
            items.Add(Properties.Resources.DuplicateRow);

            Picker picker = new Picker(items, 300d);
            if (picker.ShowDialog() == true)
            {
                if (picker.RetValStr == Properties.Resources.Delete)
                    m_pdbFields.Remove(fieldDef);
                if (picker.RetValStr == Properties.Resources.Copy)
                {
                    m_PasteRecordStr = fieldDef.ToString();
                }
                if (picker.RetValStr == Properties.Resources.Cut)
                {
                    m_PasteRecordStr = fieldDef.ToString();
                    m_pdbFields.Remove(fieldDef);
                }
                if (picker.RetValStr == Properties.Resources.Paste)
                {
                    PdbTableDef newPdbTableDef = new PdbTableDef(m_PasteRecordStr);
                    var index = m_pdbFields.IndexOf(fieldDef);
                    // Paste, Insert and Insert Divider all place the new field before the clicked
                    // one, at that field's index.
                    m_pdbFields.Insert(index, newPdbTableDef);
                }
                if (picker.RetValStr == Properties.Resources.Insert)
                {
                    PdbTableDef newPdbTableDef = new PdbTableDef();
                    var index = m_pdbFields.IndexOf(fieldDef);
                    m_pdbFields.Insert(index, newPdbTableDef);
                }
                if (picker.RetValStr == Properties.Resources.InsertDivider)
                {
                    // A divider always starts its own row and uses a maroon background.
                    // OnFieldTypeClick applies the same rule when the type is changed to divider.
                    PdbTableDef newPdbTableDef = new PdbTableDef();
                    newPdbTableDef.m_bNewRow = true;
                    newPdbTableDef._BgColor = "MAROON";
                    newPdbTableDef.m_BaseFieldType = "DIVIDER";
                    var index = m_pdbFields.IndexOf(fieldDef);
                    m_pdbFields.Insert(index, newPdbTableDef);
                }
                if (picker.RetValStr == Properties.Resources.DuplicateField)
                {
                    DuplicateField(fieldDef);
                }
                if (picker.RetValStr == Properties.Resources.DuplicateRow)
                {
                    // Every field with the clicked field's m_Row is copied to the end of the list,
                    // and only the first copy is marked as a new row. For example, if row 2 holds
                    // X and Y, then X' and Y' are appended and X' starts a new row.
                    PdbTableDef firstCopy = null;
                    foreach (var field in GetRowFields(fieldDef.m_Row))
                    {
                        PdbTableDef duplicate = DuplicateField(field);
                        if (firstCopy == null)
                        {
                            firstCopy = duplicate;
                            firstCopy.m_bNewRow = true;
                        }
                    }

                }
                if (picker.RetValStr == Properties.Resources.New)
                {
                    PdbTableDef newPdbTableDef = new PdbTableDef();
                    m_pdbFields.Add(newPdbTableDef);
                }
                Refresh();
            }
        }
        /// <summary>
        /// The copy is made by round-tripping Src through its text form, and it is always appended
        /// at the end, not next to Src.
        /// </summary>
        protected PdbTableDef DuplicateField(PdbTableDef Src)
        {
            PdbTableDef newPdbTableDef = new PdbTableDef(Src.ToString());
            m_pdbFields.Add(newPdbTableDef);
            return newPdbTableDef;
        }
        /// <summary>
        /// Returns fields in list order. The list is empty when no field has that row number.
        /// </summary>
        protected List<PdbTableDef> GetRowFields(int Row)
        {
            List<PdbTableDef> fields = new List<PdbTableDef>();
            foreach (var p in m_pdbFields)
                if (p.m_Row == Row)
                    fields.Add(p);
            return fields;
        }
        private void OnNewRow_Click(object sender, MouseButtonEventArgs e)
        {
            TextBlock tb = sender as TextBlock;
            var fieldDef = tb.DataContext as PdbTableDef;
            // Dividers keep m_bNewRow set, so this prompt is skipped for them.
            if (fieldDef.IsDivider())
                return;
            Picker picker = new Picker(new List<string>() { Properties.Resources.Yes, Properties.Resources.No }, 300d);
            picker.Prompt = "  " + Properties.Resources.PlaceFieldOnNewRowPrompt;
            if (picker.ShowDialog() == true)
            {
                fieldDef.m_bNewRow = (picker.RetValStr == Properties.Resources.Yes);
                tb.Text = picker.RetValStr;
                Refresh();
            }
        }
        /// <summary>
        /// The picker shows translated type names, and FieldTypeValues.Lookup maps the chosen name
        /// back to the stored type value.
        /// </summary>
        private void OnFieldTypeClick(object sender, MouseButtonEventArgs e)
        {
            Picker picker = new Picker(FieldTypeValues.TransList, 200d);
            if (picker.ShowDialog() == true)
            {
                TextBlock tb = sender as TextBlock;
                var fieldDef = tb.DataContext as PdbTableDef;
                tb.Text = picker.RetValStr;
                var newVal = FieldTypeValues.Lookup(tb.Text);
                if (newVal != fieldDef.m_BaseFieldType)
                {
                    // When leaving the divider type, the type is set first, so IsLabel tests the
                    // new type: a label gets a transparent background and any other type gets
                    // white.
                    if (fieldDef.IsDivider())
                    {
                        fieldDef.m_bNewRow = false;
                        fieldDef.m_BaseFieldType = newVal;
                        fieldDef._BgColor = fieldDef.IsLabel() ? "TRANSPARENT" : "WHITE";
                    }
                    fieldDef.m_BaseFieldType = newVal;
                    // When entering the divider type, the field is forced onto a new row with the
                    // maroon background.
                    if (fieldDef.IsDivider())
                    {
                        fieldDef.m_bNewRow = true;
                        fieldDef._BgColor = "MAROON";
                    }
                }
                fieldDef.m_BaseFieldType = newVal;
                Refresh();
            }
        }

        private void OnJustification_Click(object sender, MouseButtonEventArgs e)
        {
            Picker picker = new Picker(JustificationValues.TransList, 200d);
            if (picker.ShowDialog() == true)
            {
                TextBlock tb = sender as TextBlock;
                var fieldDef = tb.DataContext as PdbTableDef;
                tb.Text = picker.RetValStr;
                fieldDef._Justification = JustificationValues.Lookup(tb.Text);
                Refresh();
            }
        }
        private void OnFgColorClick(object sender, MouseButtonEventArgs e)
        {
            OnColorClick(sender, e, true);
        }
        private void OnBgColorClick(object sender, MouseButtonEventArgs e)
        {
            OnColorClick(sender, e, false);
        }
        /// <summary>
        /// One picker serves both colour cells. bFg chooses whether the looked-up value goes to
        /// _FgColor or _BgColor.
        /// </summary>
        private void OnColorClick(object sender, MouseButtonEventArgs e, bool bFg)
        {
            Picker picker = new Picker(ColorValues.TransList, 200d);
            if (picker.ShowDialog() == true)
            {
                TextBlock tb = sender as TextBlock;
                var fieldDef = tb.DataContext as PdbTableDef;
                if (fieldDef != null)
                {
                    tb.Text = picker.RetValStr;
                    string rVal = ColorValues.Lookup(tb.Text);
                    if (bFg)
                        fieldDef._FgColor = rVal;
                    else
                        fieldDef._BgColor = rVal;
                    Refresh();
                }
            }
        }
        /// <summary>
        /// This is called after every change, so edits to m_pdbFields only show once it runs.
        /// </summary>
        public void Refresh()
        {
            DynamicXaml.UpdateXaml(m_pdbFields);
            // Clearing DataContext before setting it back makes bindings such as RowSpacing read
            // their values again, even though the object has not changed.
            this.DataContext = null;
            this.DataContext = this;
            // Resetting ItemsSource rebuilds the rows, because PdbTable changes made here are not
            // shown by the grid otherwise.
            dataGrid.ItemsSource = null;
            dataGrid.ItemsSource = m_pdbFields;
        }

        private void OnRefresh_Click(object sender, RoutedEventArgs e)
        {
            Refresh();
        }

        private void OnAddField_Click(object sender, RoutedEventArgs e)
        {
            PdbTableDef fieldDef = new PdbTableDef();
            m_pdbFields.Add(fieldDef);
            Refresh();
        }
        /// <summary>
        /// The text is a spacing header followed by one line per field. With RowSpacing "4" and
        /// fields A and B, it is "Spacing:4\nA\nB\n".
        /// </summary>
        private String SaveToString()
        {
            String rVal = $"Spacing:{RowSpacing}\n";
            foreach (PdbTableDef fieldDef in m_pdbFields)
            {
                rVal += fieldDef.ToString() + "\n";
            }
            return rVal;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// If the tag is not in the map, nothing is saved.
        /// </summary>
        private void SaveToTag()
        {
            String str = SaveToString();
            var p = m_LocalTagMap.FindTag(m_FieldDefTag, false);
            if (p != null)
            {
                p.m_sValue = str;
            }
        }

        /// <summary>
        /// Only a visible window prompts, so a window that was already hidden closes without
        /// asking.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (this.Visibility == Visibility.Visible)
            {
                MessageWindow msgWin = new MessageWindow(Properties.Resources.SaveChangesPrompt, true, false, "30");
                if (msgWin.ShowDialog() == true)
                {
                    SaveToTag();
                }
                // Under explicit shutdown the close is cancelled and the window hidden, so the
                // same instance can be shown again.
                if(Application.Current.ShutdownMode == ShutdownMode.OnExplicitShutdown)
                {
                    e.Cancel = true;
                    Visibility = Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// Cancel discards nothing from m_pdbFields. It only hides the window, and only under
        /// explicit shutdown, so a later LoadFromTag reloads the saved text.
        /// </summary>
        private void Exit_Cancel_Click(object sender, RoutedEventArgs e)
        {
            if (Application.Current.ShutdownMode == ShutdownMode.OnExplicitShutdown)
            {
                Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// OK writes to the tag before hiding, so a reader of the tag sees the edits once the
        /// window is gone.
        /// </summary>
        private void Exit_Ok_Click(object sender, RoutedEventArgs e)
        {
            SaveToTag();
            if (Application.Current.ShutdownMode == ShutdownMode.OnExplicitShutdown)
            {
                Visibility = Visibility.Hidden;
            }
        }
    }
}
