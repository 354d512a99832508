/*
 * Provides WPF template selectors that pick cell templates from the main window's resources, a
 * folder tree whose nodes hold RelaySetting entries, and a controller that opens and hides the
 * relay settings window. The two import selectors choose between button and read-only templates
 * from the static edit flag on SettingsViewWindow. TreeItems makes callers add children together
 * with their parent, so the Parent links that GetFolders walks to build a "|"-joined path get set
 * on each child added that way. The controller keeps a single static window reference, and every
 * hide ends by notifying App.Driver.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using Newtonsoft.Json;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using System.Windows.Markup;
using RtmsApp.Settings;
using LiveChartsCore.Kernel;
using System.Diagnostics.Eventing.Reader;

namespace RtmsApp.RelaySettings
{
	/// <summary>
	/// Returns the ButtonUniqueScript template for any non-null item, whatever the item holds; the
	/// cast throws InvalidCastException if the item is not a RelaySetting.
	/// </summary>
	public class UniqueScriptTemplateSelector : DataTemplateSelector
	{
		public override DataTemplate SelectTemplate(object item, DependencyObject container)
		{
			if (item == null)
				return base.SelectTemplate(item, container);

			RelaySetting Setting = (RelaySetting)item;

			return (DataTemplate)System.Windows.Application.Current.MainWindow.FindResource("ButtonUniqueScript");
		}

	}

	public class ImportMappingsTemplateSelector : DataTemplateSelector
	{
		public override DataTemplate SelectTemplate(object item, DependencyObject container)
		{
			if (item == null)
				return base.SelectTemplate(item, container);

			DataTemplate Tmp = null;
			RelaySetting Setting = (RelaySetting)item;
			// The static flag is read when a cell is templated, so every row shows the same edit
			// or read-only variant.
			if (SettingsViewWindow.m_bEdit)
			{
				Tmp = (DataTemplate)System.Windows.Application.Current.MainWindow.FindResource("ButtonImportMappings");
			}
			else
				Tmp = (DataTemplate)System.Windows.Application.Current.MainWindow.FindResource("ReadOnlyImportMappings");

			return Tmp;
		}
	}

	public class ImportScriptTemplateSelector : DataTemplateSelector
	{
		public override DataTemplate SelectTemplate(object item, DependencyObject container)
		{
			if (item == null)
				return base.SelectTemplate(item, container);

			// Same edit or read-only choice as the mappings selector, using the script resources.
			DataTemplate Tmp = null;
			RelaySetting Setting = (RelaySetting)item;
			if (SettingsViewWindow.m_bEdit)
			{
				Tmp = (DataTemplate)System.Windows.Application.Current.MainWindow.FindResource("ButtonImportScript");
			}
			else
				Tmp = (DataTemplate)System.Windows.Application.Current.MainWindow.FindResource("ReadOnlyImportScript");

			return Tmp;
		}
	}

	public class SettingTreeItem : NotifyPropertyChanged
	{
		public bool bOneNotInReport = false;
		public bool bOneInReport = false;
		public bool IsExpanded { get; set; }
		public bool IsSelected { get; set; }
		public Visibility Visibility { get; set; }
		public TreeItems Items { get; set; }
		/// <summary>
		/// Null marks a root; set only by the two-argument Add and Insert of TreeItems.
		/// </summary>
		public SettingTreeItem Parent = null;

		private string name;
		public string Name
		{
			get { return name; }
			set { SetField(ref name, value); }
		}

		/// <summary>
		/// True when no setting is read-only, including when m_Settings is empty.
		/// </summary>
		public bool IsEditable()
		{
			bool bEditable = true;
			foreach (RelaySetting Setting in m_Settings)
			{
				if (!Setting.IsEditable)
					{ bEditable = false; break; }
			}
			return bEditable;
		}
		/// <summary>
		/// Stops at the first setting with InReport false; false for an empty list.
		/// </summary>
		public bool HasOneNotInReport()
		{
			bool bHasOneNotInReport = false;
			foreach (RelaySetting Setting in m_Settings)
			{
				if (!Setting.InReport)
					{ bHasOneNotInReport = true; break; }
			}
			return bHasOneNotInReport;
		}
		public bool HasOneInReport()
		{
			bool bHasOneInReport = false;
			foreach (RelaySetting Setting in m_Settings)
			{
				if (Setting.InReport)
					{ bHasOneInReport = true; break; }
			}
			return bHasOneInReport;
		}

		/// <summary>
		/// Settings held directly by this folder; those of subfolders sit in the child items' own
		/// lists.
		/// </summary>
		public ObservableCollection<RelaySetting> m_Settings = new ObservableCollection<RelaySetting>();
		public SettingTreeItem(string name)
		{
			Name = name;
			Items = new TreeItems();
		}
		/// <summary>
		/// Deep copy: each setting is copied through the RelaySetting copy constructor, and each
		/// child subtree is copied recursively and attached with this copy as its Parent.
		/// </summary>
		public SettingTreeItem(SettingTreeItem Src, string Folders) : this(Src.Name)
		{
			foreach (RelaySetting Setting in Src.m_Settings)
			{
				RelaySetting NewCopy = new RelaySetting(Setting);
				m_Settings.Add(NewCopy);
			}
			foreach (SettingTreeItem Child in Src.Items)
			{
				Add(new SettingTreeItem(Child, GetFolders()));
			}
		}
		/// <summary>
		/// Goes through the two-argument overload so the child's Parent points here.
		/// </summary>
		public void Add(SettingTreeItem NewItem)
		{
			Items.Add(NewItem, this);
		}
		/// <summary>
		/// Walks Parent links up to the root, inserting each name at the front; a child "B" under
		/// root "A" gives "A|B".
		/// </summary>
		public string GetFolders()
		{
			List<string> Folders = new List<string>();
			string StrName = "";
			SettingTreeItem Item = this;
			while (Item != null)
			{
				Folders.Insert(0, Item.Name);
				Item = Item.Parent;
			}
			foreach (string str in Folders)
			{
				if (StrName.Length > 0)
					StrName += "|";
				StrName += str;
			}
			return StrName;
		}
	} // SettingTreeItem

	/// <summary>
	/// The one-argument Add and Insert hide the base members rather than override them, so they
	/// throw only when called through a TreeItems reference.
	/// </summary>
	public class TreeItems : ObservableCollection<SettingTreeItem>
	{
		public void Add(SettingTreeItem Item)
		{
			throw new NotSupportedException();
		}
		public void Insert(int Ndx, SettingTreeItem Item)
		{
			throw new NotSupportedException();
		}
		public void Insert(int Ndx, SettingTreeItem Item, SettingTreeItem Parent)
		{
			// The base insert raises CollectionChanged before Parent is set, so handlers still see
			// the old Parent.
			base.Insert(Ndx, Item);
			Item.Parent = Parent;
		}
		public void Add(SettingTreeItem Item, SettingTreeItem Parent)
		{
			base.Add(Item);
			Item.Parent = Parent;
		}
	}

	public class RelaySettingsController
	{
		/// <summary>
		/// Static so the static HideWindow can reach it; at most one window is referenced at a
		/// time, across all controller instances.
		/// </summary>
		private static SettingsViewWindow _relaySettingsMainWnd;
		public List<RelaySetting> m_SettingsView = new List<RelaySetting>();

		/// <summary>
		/// Deletes the main window.
		/// </summary>
		public void DeleteMainWindow()
		{
			if (_relaySettingsMainWnd != null)
				_relaySettingsMainWnd.IsVisibleChanged -= _relaySettingsMainWnd_IsVisibleChanged;

			_relaySettingsMainWnd = null;
		}
		public void RelaySettings_ShowWindow(string CsvFileName)
		{
			m_SettingsView.Clear();

			// Each call makes a new window; the previous window's handler is unhooked first, so
			// hiding it no longer hides the new one or tells the driver.
			DeleteMainWindow();
			_relaySettingsMainWnd = new SettingsViewWindow(CsvFileName);
			// The file name goes to the constructor and is also stored on the window.
			_relaySettingsMainWnd.m_FileName = CsvFileName;

			_relaySettingsMainWnd.IsVisibleChanged += _relaySettingsMainWnd_IsVisibleChanged;
			// Setting Topmost and then clearing it brings the new window to the front without
			// keeping it above other windows.
			_relaySettingsMainWnd.Topmost = true;
			_relaySettingsMainWnd.Show();
			_relaySettingsMainWnd.Focus();
			_relaySettingsMainWnd.Topmost = false;
		}
		private void _relaySettingsMainWnd_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// Runs for every hide, so the driver callback fires on each hide.
			if (!Convert.ToBoolean(e.NewValue))
				HideWindow();
		}

		/// <summary>
		/// On a visible window, Hide raises IsVisibleChanged, whose handler calls back in; by then
		/// the window is hidden, so the second pass notifies the driver. With no window, or one
		/// already hidden, the driver is notified at once.
		/// </summary>
		public static void HideWindow()
		{
			// Hiding a visible window calls back here through IsVisibleChanged, which tells the
			// driver once.
			if (_relaySettingsMainWnd != null && _relaySettingsMainWnd.IsVisible) { _relaySettingsMainWnd.Hide(); return; }

			_relaySettingsMainWnd?.Hide();
			App.Driver.RelaySettings_OnHideWindow();
		}
	}

	public class TreeItemTemplateSelector : DataTemplateSelector
	{
		public override DataTemplate SelectTemplate(object item, DependencyObject container)
		{
			if (item == null)
				return base.SelectTemplate(item, container);

			DataTemplate Tmp = null;
			SettingTreeItem TreeItem = (SettingTreeItem)item;
			// Selected items get the string cell template, all others the plain enum template.
			if (TreeItem.IsSelected)
				Tmp = (DataTemplate)System.Windows.Application.Current.MainWindow.FindResource("EnumStringCellTemplate");
			else
				Tmp = (DataTemplate)System.Windows.Application.Current.MainWindow.FindResource("EnumCellTemplate");

			return Tmp;
		}
	}
}
