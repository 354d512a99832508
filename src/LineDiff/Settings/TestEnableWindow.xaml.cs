/*
 * Lets the user choose which test views are enabled, working on a copy of the model's
 * EnabledViews. It shows one checkbox row per entry in LineDiffController.TestViews, hiding Slope
 * and Shot in alpha-plane mode and hiding the two alpha-plane views otherwise. The preset buttons
 * only change the rows. Check writes the rows into the copy and returns true, while Exit returns
 * false, and the caller decides whether to copy the result back.
 */
using RtmsApp.Tools;
using RtmsApp.LineDiff.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.ObjectModel;

namespace RtmsApp.LineDiff.Settings
{
	/// <summary>
	/// Interaction logic for TestEnableWindow.xaml
	/// </summary>
	public partial class TestEnableWindow : Window, INotifyPropertyChanged
	{
		public ObservableCollection<TestEnableWindowRow> Rows { get; } = new ObservableCollection<TestEnableWindowRow>();

		public TestEnableWindow(SettingsModel SM)
		{
			InitializeComponent();
			DataContext = this;
			// Copying the whole set first means views that get no row keep their current state in
			// the result.
			EnabledViews.Copy(SM.EnabledViews);
			var isAP = SM.SlopeType ==  SlopeTypes.AlphaPlane;
			foreach (var item in LineDiffController.TestViews)
			{
				if ((item.Key == Views.Slope) && isAP)
					continue;
				if ((item.Key == Views.Shot) && isAP)
					continue;
				if ((item.Key == Views.AlphaPlaneSearch) && !isAP)
					continue;
				if ((item.Key == Views.AlphaPlaneShot) && !isAP)
					continue;
				else
					Rows.Add(new TestEnableWindowRow() { View = item.Key, Enabled = SM.EnabledViews.IsViewEnabled(item.Key), TestName = item.Value.TestName });
			}
		}

		private EnabledViews _enabledViews = new EnabledViews();
		public EnabledViews EnabledViews
		{
			get => _enabledViews;
			set => SetProperty(ref _enabledViews, value);
		}
		private void Check_Button_Click(object sender, RoutedEventArgs e)
		{
			// Only views that have a row are written, and hidden views keep the state copied in
			// the constructor.
			foreach (var item in Rows)
			{
				this.EnabledViews.SetViewEnabled(item.View, item.Enabled);
			}
			this.DialogResult = true;
			Close();
		}

		private void Exit_Button_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = false;
			Close();
		}
		#region INotifyPropertyChanged
		protected bool SetProperty<T>(ref T backingStore, T value, [CallerMemberName] string propertyName = "", Action? onChanged = null)
		{
			if (EqualityComparer<T>.Default.Equals(backingStore, value))
				return false;

			backingStore = value;
			onChanged?.Invoke();
			OnPropertyChanged(propertyName);
			return true;
		}
		public event PropertyChangedEventHandler? PropertyChanged;
		protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
		#endregion

		private void EnableAll_Button_Click(object sender, RoutedEventArgs e)
		{
			foreach (var item in Rows)
			{
				item.Enabled = true;
			}
		}

		private void DisableAll_Button_Click(object sender, RoutedEventArgs e)
		{
			foreach (var item in Rows)
			{
				item.Enabled = false;
			}
		}

		private void Commisioning_Button_Click(object sender, RoutedEventArgs e)
		{
			foreach (var item in Rows)
			{
				//	for Commisioning enable all tests supported by this software.
				item.Enabled = true;
			}
		}
		/// <summary>
		/// Diff tests that are recommended for annual maintenance.
		/// </summary>
		private void Maintenance_Button_Click(object sender, RoutedEventArgs e)
		{
			// Enables exactly these five views among the listed rows and disables every other row.
			foreach (var item in Rows)
			{
				if ((item.View == Views.Stabilization) || (item.View == Views.Timing_Local) || (item.View == Views.Timing_Remote) || (item.View == Views.Shot) || (item.View == Views.AlphaPlaneShot))
					item.Enabled = true;
				else
					item.Enabled = false;
			}
		}

	}
}
