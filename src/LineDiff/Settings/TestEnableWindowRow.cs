using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace RtmsApp.LineDiff.Settings
{
	/// <summary>
	/// One test of the test enable window. Enabled raises PropertyChanged, so the check boxes
	/// follow the Enable All / Maintenance buttons, which set it in code.
	/// </summary>
	public class TestEnableWindowRow : INotifyPropertyChanged
	{
		private Views _view;
		private bool _enabled;
		private string _testName;

		public Views View { get => _view; set => SetProperty(ref _view, value); }
		public bool Enabled { get => _enabled; set => SetProperty(ref _enabled, value); }
		public string TestName { get => _testName; set => SetProperty(ref _testName, value); }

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
	}
}
