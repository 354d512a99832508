/*
 * A WPF user control around a tree view of SettingTreeItem objects, with context-menu and keyboard
 * commands for cut, copy, paste, delete, delete-all, new folder and in-place rename. Cut and copy
 * only record the selected item, and each clears the other's record. BaseTreePaste later moves the
 * cut item, or clones the copied one, next to or under the current selection. Permission comes
 * from CanEdit, which combines the static SettingsViewWindow.m_bEdit with the parent window's
 * m_bGroupEditAllowed. m_ParentWindow must be assigned before most commands run, because top-level
 * items live in its SettingsData. IsInEditMode drives renaming and raises PropertyChanged for it.
 */
using System;
namespace RtmsApp.RelaySettings
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    public partial class WpfTreeViewInPlaceEditControl : UserControl, INotifyPropertyChanged
    {
        bool isInEditMode { set { _isInEditMode = value; } get { return _isInEditMode; } }
        /// <summary>
        /// The setter raises PropertyChanged on every assignment, even when the value does not
        /// change.
        /// </summary>
        public bool IsInEditMode
        {
            get { return isInEditMode; }
            set
            {
                isInEditMode = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("IsInEditMode"));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The cut item stays in its collection until a paste removes it from there.
        /// </summary>
        protected SettingTreeItem m_CutTreeItem = null;
        /// <summary>
        /// BaseTreePaste clears this after cloning, so a copied item is pasted once.
        /// </summary>
        protected SettingTreeItem m_CopyTreeItem = null;
        /// <summary>
        /// Assigned by the owning window. GetParentItems, CanEdit(false), OnTreeDeleteAll and the
        /// context menu dereference it without a null check.
        /// </summary>
        public SettingsViewWindow m_ParentWindow = null;
        private bool _isInEditMode;
        /// <summary>
        /// Passing true lets a cut through when only the global m_bEdit flag is set, even if group
        /// editing is not allowed.
        /// </summary>
        public void OnTreeCut(object sender, RoutedEventArgs e)
        {
            if (!EditCheck(true))
            {
                return;
            }
            m_CopyTreeItem = null;
            m_CutTreeItem = GetSelectedItem();
        }
        public SettingTreeItem GetSelectedItem()
        {
            return (SettingTreeItem)treeView.SelectedItem;
        }
        /// <summary>
        /// The parent is selected before removal so the selection moves off the deleted item. For a
        /// top-level item the parent is null and Select does nothing.
        /// </summary>
        public void OnTreeDelete(object sender, RoutedEventArgs e)
        {
            SettingTreeItem sti = GetSelectedItem();
            if (sti == null || !EditCheck())
            {
                return;
            }
            if (MessageBox.Show(String.Format(Properties.Resources.MessageBox_DelteItemFmt,sti.Name), Properties.Resources.DeletePrompt, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                TreeItems items = GetParentItems(sti);
                Select(sti.Parent);
                items.Remove(sti);
            }
        }
        /// <summary>
        /// bAllowFixed is passed straight to CanEdit. A refusal shows a message and returns false.
        /// </summary>
        protected bool EditCheck(bool bAllowFixed = false)
        {
            if (!CanEdit(bAllowFixed))
            {
                MessageBox.Show(Properties.Resources.EditNotAllowed);
                return false;
            }
            return true;

        }
        /// <summary>
        /// Unlike cut, copy needs full permission, including group editing.
        /// </summary>
        public void OnTreeCopy(object sender, RoutedEventArgs e)
        {
            if (!EditCheck())
            {
                return;
            }
            m_CutTreeItem = null;
            m_CopyTreeItem = GetSelectedItem();
        }

        /// <summary>
        /// Return the parent TreeItems 
        /// </summary>
        protected TreeItems GetParentItems(SettingTreeItem sti)
        {
            TreeItems items = null;
            SettingTreeItem parent = sti.Parent;
            if (parent == null)
            {
                items = m_ParentWindow.SettingsData;
            }
            else
            {
                items = parent.Items;
            }
            return items;
        }
        /// <summary>
        /// Returns an empty string for a top-level item.
        /// </summary>
        protected string GetParentFolders(SettingTreeItem sti)
        {
            string Folders = "";
            if (sti.Parent != null)
            {
                Folders = sti.Parent.GetFolders();
            }
            return Folders;
        }
        /// <summary>
        /// Only the tree view's own generator is queried, so this returns null for nested items or
        /// ungenerated containers, and Select then does nothing.
        /// </summary>
        public TreeViewItem GetTreeViewItem(SettingTreeItem AtItem)
        {
            return treeView.ItemContainerGenerator.ContainerFromItem(AtItem) as TreeViewItem;
        }
        public void Select(SettingTreeItem AtItem)
        {
            if (AtItem != null)
            {
                TreeViewItem TvItem = GetTreeViewItem(AtItem);
                if (TvItem != null)
                {
                    TvItem.IsSelected = true; ;
                }
            }
        }
        /// <summary>
        /// Example: with X cut and Y selected, a sibling paste removes X from its collection and
        /// inserts it at Y's index, just before Y. A child paste adds X to Y instead.
        /// </summary>
        public void BaseTreePaste(bool bAsChild)
        {
            if (!EditCheck(true))
            {
                return;
            }
            // sti is used only to find the cut item's collection. Because cut and copy clear each
            // other, sti is the cut item whenever m_CutTreeItem is set.
            SettingTreeItem sti = m_CopyTreeItem != null ? m_CopyTreeItem : m_CutTreeItem;

            SettingTreeItem AtItem = GetSelectedItem();
            SettingTreeItem newItem = null;
            // Nothing is pasted without a target, or onto the cut item itself; the cut item then
            // stays where it is.
            if (AtItem == null || AtItem == m_CutTreeItem)
            {
                return;
            }

            if (m_CutTreeItem != null)
            {
                GetParentItems(sti).Remove(m_CutTreeItem);
                newItem = m_CutTreeItem;
            }
            if (m_CopyTreeItem != null)
            {
                // The clone takes the target's folders for a child paste. For a sibling paste it
                // takes the parent's folders, or the target's own folders when the target is
                // top-level.
                string Folders = AtItem.GetFolders(); ;
                if (!bAsChild && AtItem.Parent != null)
                {
                    Folders = GetParentFolders(AtItem);
                }
                newItem = new SettingTreeItem(m_CopyTreeItem, Folders);
                m_CopyTreeItem = null;
            }
            if (newItem != null)
            {
                if (bAsChild)
                {
                    AtItem.Add(newItem);
                    TreeViewItem itm = GetTreeViewItem(newItem);
                }
                else
                {
                    TreeItems items = GetParentItems(AtItem);
                    // Inserting at the target's index places the new item before the target.
                    int idx = items.IndexOf(AtItem);
                    items.Insert(idx, newItem, AtItem.Parent);
                }
            }

        }
        protected TreeView GetTreeView()
        {
            return treeView;
        }

        /// <summary>
        /// Only the menu item whose Name matches is touched. Collapsed removes it from the layout
        /// instead of leaving a blank gap.
        /// </summary>
        protected void SetMenuVisibility(MenuItem cmi, string Name, Boolean bEnabled)
        {
            if (cmi.Name == Name)
            {
                if (bEnabled)
                {
                    cmi.Visibility = Visibility.Visible;
                }
                else
                {
                    cmi.Visibility = Visibility.Collapsed;
                }
            }
        }

        public void OnTreeRename(object sender, RoutedEventArgs e)
        {
            IsInEditMode = true;
        }
        /// <summary>
        /// Depth-first: each first item's children are emptied before the item itself is removed,
        /// repeating at index 0 until the collection is empty.
        /// </summary>
        public void TreeDelete(TreeItems Items)
        {
            while (Items.Count > 0)
            {
                SettingTreeItem sti = Items[0];
                TreeDelete(sti.Items);
                Items.Remove(sti);
            }
        }
        /// <summary>
        /// Clears the whole collection that holds the selected item, then asks the window to
        /// refresh. The context menu shows this only when the root item is selected.
        /// </summary>
        public void OnTreeDeleteAll(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show(Properties.Resources.DeleteAllPrompt, "", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                SettingTreeItem AtItem = GetSelectedItem();
                TreeItems items = GetParentItems(AtItem);

                TreeDelete(items);
                m_ParentWindow.Refresh();
            }
        }
        public void OnTreeNewFolder(object sender, RoutedEventArgs e)
        {
            OnTreeNewFolderBase(sender, e, false);
        }
        public void OnTreeNewChildFolder(object sender, RoutedEventArgs e)
        {
            OnTreeNewFolderBase(sender, e, true);
        }
        /// <summary>
        /// As a sibling, the new folder is inserted at the selected item's index, before it. As a
        /// child, it is added to the selected item. Both paths need a selection.
        /// </summary>
        public void OnTreeNewFolderBase(object sender, RoutedEventArgs e, bool bAsChild)
        {
            SettingTreeItem AtItem = GetSelectedItem();
            SettingTreeItem newItem = new SettingTreeItem("New Folder");
            TreeItems items = GetParentItems(AtItem);
            int idx = items.IndexOf(AtItem);
            if (bAsChild)
            {
                AtItem.Add(newItem);
            }
            else
            {
                items.Insert(idx, newItem, AtItem.Parent);
            }
        }
        /// <summary>
        /// Can the item be edited?
        /// </summary>
        public bool CanEdit(bool bAllowFixed = false)
        {
            if (bAllowFixed)
            {
                return SettingsViewWindow.m_bEdit;
            } else
            {
                return m_ParentWindow.m_bGroupEditAllowed && SettingsViewWindow.m_bEdit;
            }
        }
        /// <summary>
        /// Works out permission and selection flags, then shows or collapses each menu entry by its
        /// Name. idx is the selected item's position among its siblings and siz is their count.
        /// bHasItems is true whenever something is selected, since that item sits in its own
        /// sibling collection.
        /// </summary>
        public void SettingTreeContextMenuOpen(object sender, ContextMenuEventArgs e)
        {
            Grid g = sender as Grid;

            bool bCanEdit = false;
            bool bCanPaste = false;
            bool bCanPasteAfter = false;
            bool bHasItems = false;
            bool bIsRoot = false;

            TreeView tv = GetTreeView();

            ContextMenu cm = g.ContextMenu;
            if (cm == null)
            {
                return;
            }
            object selectedItem = treeView.SelectedItem;
            SettingTreeItem AtItem = GetSelectedItem();

            bool bNone = false;
            int idx = -1;
            int siz = 0;

            if (AtItem == null)
            {
                bNone = true;
            }
            else
            {
                TreeItems items = GetParentItems(AtItem);
                idx = items.IndexOf(AtItem);
                bHasItems = items.Count > 0;
                siz = items.Count;
            }
            SettingTreeItem firstItem = m_ParentWindow.GetFirstItem();
            if ((selectedItem == firstItem))
            {
                bIsRoot = true;
            }

            // bCanEdit is still false here, so bCanNew starts false. It becomes true only when
            // m_bEdit is set and a top-level item is selected.
            bool bCanNew = bCanEdit;

            bCanEdit = CanEdit() && !bNone;
            bCanPaste = !bNone && CanEdit(true) && ((m_CopyTreeItem != null || m_CutTreeItem != null));
            bCanPasteAfter = bCanPaste;

            if ((!bCanNew) && (SettingsViewWindow.m_bEdit && !bNone && AtItem.Parent == null))
            {
                bCanNew = true;
            }
            bool bCanFixed = CanEdit(true);

            foreach (MenuItem cmi in cm.Items)
            {
                // Paste-after stays enabled only when the selection is the last sibling. Example:
                // siz 3, idx 2 keeps it; idx 1 clears it.
                if (idx < siz - 1 || idx < 0)
                {
                    bCanPasteAfter = false;
                }
                SetMenuVisibility(cmi, "DeleteAll", bCanFixed && bHasItems && bIsRoot);
                SetMenuVisibility(cmi, "TreeCut", bCanFixed && bHasItems);
                SetMenuVisibility(cmi, "TreeCopy", bCanEdit && bHasItems);
                SetMenuVisibility(cmi, "TreeDelete", bCanEdit && bHasItems);
                SetMenuVisibility(cmi, "TreeNew", bCanNew);
                SetMenuVisibility(cmi, "TreeNewChild", bCanEdit);
                SetMenuVisibility(cmi, "TreePaste", bCanPaste);
                SetMenuVisibility(cmi, "TreePasteAfter", bCanPasteAfter);
                SetMenuVisibility(cmi, "TreeNoEdit", !bCanEdit && !bCanNew);
                SetMenuVisibility(cmi, "TreeRename", bCanFixed);
                SetMenuVisibility(cmi, "TreeChildPaste", bCanPaste);
                SetMenuVisibility(cmi, "TreeNoneSelected", bNone);
            }
        }

        /// <summary>
        /// A child paste needs only fixed permission, while a sibling paste needs full permission.
        /// BaseTreePaste checks EditCheck(true) again in both cases.
        /// </summary>
        public void OnTreePasteChild(object sender, RoutedEventArgs e)
        {
            if (!EditCheck(true))
            {
                return;
            }
            BaseTreePaste(true);
        }
        public void OnTreePaste(object sender, RoutedEventArgs e)
        {
            if (!EditCheck())
            {
                return;
            }
            BaseTreePaste(false);
        }

        public WpfTreeViewInPlaceEditControl()
        {
            InitializeComponent();
        }

        #region OnEditComplete

        /// <summary>
        /// When the text box appears it takes focus and selects all its text, and the current text
        /// is saved so Escape can restore it.
        /// </summary>
        private void editableTextBoxHeader_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            TextBox tb = (TextBox)sender;
            if (tb.IsVisible)
            {
                tb.Focus();
                tb.SelectAll();
                oldText = tb.Text;
            }
        }
        String oldText;

        /// <summary>
        /// Return keeps the typed text. Escape puts the saved text back before leaving edit mode.
        /// </summary>
        public void editableTextBoxHeader_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                this.IsInEditMode = false;
            }
            if (e.Key == Key.Escape)
            {
                ((TextBox)sender).Text = this.oldText;
                this.IsInEditMode = false;
            }
        }

        /// <summary>
        /// Losing focus ends editing and keeps whatever was typed.
        /// </summary>
        private void editableTextBoxHeader_LostFocus(object sender, RoutedEventArgs e)
        {

            this.IsInEditMode = false;

        }
        #endregion
        #region MouseDown
        private void textBlockHeader_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            TreeViewItem tvi = FindTreeItem(e.OriginalSource as DependencyObject);
            if (tvi.IsSelected)
            {
               
            }
        }

        /// <summary>
        /// Walks up the visual tree until it reaches a TreeViewItem, and returns null if there is
        /// none.
        /// </summary>
        private static TreeViewItem FindTreeItem(DependencyObject source)
        {
            while (source != null && !(source is TreeViewItem))
                source = System.Windows.Media.VisualTreeHelper.GetParent(source);

            return source as TreeViewItem;
        }
        #endregion MouseDown
        /// <summary>
        /// Any change of selection cancels a rename in progress before the window is told about it.
        /// </summary>
        private void treeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            IsInEditMode = false;
            if (m_ParentWindow != null)
            {
                m_ParentWindow.OnSelectSetting(sender, e);
            }
        }

        /// <summary>
        /// F2 renames and Delete deletes. Ctrl+C copies and Ctrl+V pastes as a sibling. Modifiers
        /// must equal Control exactly, so Ctrl+Shift+C does not count.
        /// </summary>
        public void treeView_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F2)
            {
                OnTreeRename(sender, e);
            }
            if (e.Key == Key.Delete)
            {
                OnTreeDelete(sender, e);
            }
            if ((e.Key == Key.C) && (e.KeyboardDevice.Modifiers == ModifierKeys.Control))
            {
                OnTreeCopy(sender, e);
            }
            if ((e.Key == Key.V) && (e.KeyboardDevice.Modifiers == ModifierKeys.Control))
            {
                OnTreePaste(sender, e);
            }
        }
    }
}
