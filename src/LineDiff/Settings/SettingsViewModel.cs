/*
 * Backs the line-differential settings screen by wrapping a SettingsModel and exposing commands
 * the view binds to. Each command either flips a model value in place or opens a Picker dialog,
 * and writes the choice back only when the dialog returns true. Changes to the CT ratios, the CT
 * multipliers, the interposing flag or the full-load current make LineDiffController.DiffMath
 * recalculate its W1/W2 currents. The slope type decides what the slope table holds and which test
 * views are enabled. One cubic-spline window at a time is tracked in a field, and it is closed on
 * unload or when the slope type moves away from CubicSpline.
 */
using RtmsApp.Controls;
using RtmsApp.LineDiff.Common;
using RtmsApp.Tools;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace RtmsApp.LineDiff.Settings
{
	class SettingsViewModel : INotifyPropertyChanged
	{
		public SettingsViewModel(SettingsModel SettingsModel)
		{
			this.SettingsModel = SettingsModel;
			CTRatioSecondaryCommand = new RelayCommand<string>((string b) => HandleCTRatioSecondary(b));
			AmpstoPerUnitDivisorCommand = new RelayCommand<string>((string b) => HandleAmpstoPerUnitDivisor(b));
			PhaseSequenceTypeCommand = new RelayCommand<string>((string b) => HandlePhaseSequenceType(b));
			// The three unit toggles turn PerUnit into Amps and turn any other value into PerUnit.
			TogglePickupUnitCommand = new RelayCommand<string>((string _) => SettingsModel.PickupUnit = SettingsModel.PickupUnit == PickupUnitTypes.PerUnit ? PickupUnitTypes.Amps : PickupUnitTypes.PerUnit);
			ToggleUnrestrainedPickupUnitCommand = new RelayCommand<string>((string _) => SettingsModel.UnrestrainedPickupUnit = SettingsModel.UnrestrainedPickupUnit == PickupUnitTypes.PerUnit ? PickupUnitTypes.Amps : PickupUnitTypes.PerUnit);
			ToggleStartingIdiffUnitCommand = new RelayCommand<string>((string _) => SettingsModel.StartingIdiffUnit = SettingsModel.StartingIdiffUnit == PickupUnitTypes.PerUnit ? PickupUnitTypes.Amps : PickupUnitTypes.PerUnit);
			SlopeTypeCommand = new RelayCommand<string>((string b) => HandleSlopeType(b));
			IBiasEquationCommand = new RelayCommand<string>((string b) => HandleIBiasEquation(b));
			UpdateSlopeTableCommand = new RelayCommand<string>((string b) => HandleUpdateSlopeTable(b));
			ToggleCTDirectionCommand = new RelayCommand<string>((string b) => HandleToggleCTDirection(b));
			ToggleNameplateFormatCommand = new RelayCommand<string>((string b) => HandleToggleNameplateFormat(b));
			ShowCubicSplineWindowCommand = new RelayCommand<string>((string b) => HandleShowCubicSplineWindow(b));
			ShowTestEnableWindowCommand = new RelayCommand<string>((string b) => HandleShowTestEnableWindow(b));
			// Fills SettingsModel.SlopeTableItems for the slope type already loaded into the
			// model, so the table matches it before the view first shows it.
			UpdateSlopeTableCommand.Execute("");
			SettingsModel.PropertyChanged += SettingsModel_PropertyChanged;
		}
		/// <summary>
		/// Only the properties listed here trigger a W1/W2 recalculation, and every other change is
		/// ignored, so a new input to that calculation needs its own case.
		/// </summary>
		private void SettingsModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case nameof(SettingsModel.FullLoadCurrentA):
				case nameof(SettingsModel.IsInterposingCTs):
				case nameof(SettingsModel.CTRatioLocalPrimaryA):
				case nameof(SettingsModel.CTRatioLocalSecondaryA):
				case nameof(SettingsModel.CTRatioRemotePrimaryA):
				case nameof(SettingsModel.CTRatioRemoteSecondaryA):
				case nameof(SettingsModel.CTMultLocal):
				case nameof(SettingsModel.CTMultRemote):
					LineDiffController.DiffMath.CalcW1W2Current();
					break;
			}
		}
		public SettingsModel SettingsModel { get; protected set; }

		/// <summary>
		/// Closing the window fires its Closed handler, which sets the field back to null, so a
		/// later show command creates a fresh window.
		/// </summary>
		public void OnViewUnloaded()
		{
			if (_cubicSplineWindow is not null)
				_cubicSplineWindow.Close();
		}
		public ICommand CTRatioSecondaryCommand { get; }
		/// <summary>
		/// Only the exact string "remote" edits the remote secondary, and any other argument, null
		/// included, edits the local one. The choices are 1, 5 and 2.5 A, and cancelling leaves the
		/// model unchanged.
		/// </summary>
		private void HandleCTRatioSecondary(string RemoteStr)
		{
			var isRemote = RemoteStr == "remote";
			var picker = new Picker() { Prompt = (isRemote ? Properties.Resources.RemoteCTSecondary: Properties.Resources.LocalCTSecondary) };
			picker.Items.Add(new PickerItem() { Text = "1", RetVal = 1f });
			picker.Items.Add(new PickerItem() { Text = "5", RetVal = 5f });
			picker.Items.Add(new PickerItem() { Text = "2.5", RetVal = 2.5f });
			var retVal = picker.ShowDialog();
			if (retVal == true)
			{
				if (isRemote)
					SettingsModel.CTRatioRemoteSecondaryA = (float)picker.RetVal;
				else
					SettingsModel.CTRatioLocalSecondaryA = (float)picker.RetVal;
			}
		}

		public ICommand AmpstoPerUnitDivisorCommand { get; }
		private void HandleAmpstoPerUnitDivisor(string b)
		{
			var picker = new Picker() { Prompt = Properties.Resources.NominalCurrent };
			var convert = new AmpsToPerUnitDivisorTypesToLabelConverter();
			// One entry is added per enum value, labelled through the same converter the view
			// uses, so adding an enum member adds a picker entry automatically.
			foreach (object item in System.Enum.GetValues(typeof(AmpsToPerUnitDivisorTypes)))
				picker.Items.Add(new PickerItem() { Text = convert.Convert(item, typeof(string), null, CultureInfo.CurrentCulture).ToString(), RetVal = item });
			var retVal = picker.ShowDialog();
			if (retVal == true)
			{
				SettingsModel.AmpstoPerUnitDivisor = (AmpsToPerUnitDivisorTypes)picker.RetVal;
			}
		}
		public ICommand PhaseSequenceTypeCommand { get; }
		private void HandlePhaseSequenceType(string b)
		{
			// ABC becomes ACB, and any other value becomes ABC.
			SettingsModel.PhaseSequenceType = SettingsModel.PhaseSequenceType == RtmsApp.Settings.PhaseSequenceTypes.ABC ? RtmsApp.Settings.PhaseSequenceTypes.ACB : RtmsApp.Settings.PhaseSequenceTypes.ABC;
		}
		public ICommand TogglePickupUnitCommand {  get; }
		public ICommand ToggleUnrestrainedPickupUnitCommand { get; }
		public ICommand ToggleStartingIdiffUnitCommand { get; }
		public ICommand SlopeTypeCommand { get; }
		/// <summary>
		/// Records whether the old type was AlphaPlane before the picker opens, because the
		/// enabled-view flags are only rewritten when a choice crosses that boundary. Going from
		/// any other type to AlphaPlane disables Slope and Shot and enables AlphaPlaneSearch and
		/// AlphaPlaneShot, and going back does the reverse. Moving between two non-alpha-plane
		/// types leaves the user's enabled flags untouched.
		/// </summary>
		private void HandleSlopeType(string b)
		{
			var oldAP = SettingsModel.SlopeType == SlopeTypes.AlphaPlane;
			var picker = new Picker() { Prompt = Properties.Resources.SlopeType };
			var convert = new SlopeTypesToLabelConverter();
			foreach (object item in System.Enum.GetValues(typeof(SlopeTypes)))
				picker.Items.Add(new PickerItem() { Text = convert.Convert(item, typeof(string), null, CultureInfo.CurrentCulture).ToString(), RetVal = item });
			var retVal = picker.ShowDialog();
			if (retVal == true)
			{
				SettingsModel.SlopeType = (SlopeTypes)picker.RetVal;
				// Runs after SlopeType is assigned, so the table is rebuilt for the newly chosen
				// type.
				UpdateSlopeTableCommand.Execute("");
				if (SettingsModel.SlopeType != SlopeTypes.CubicSpline)
				{
					if (_cubicSplineWindow is not null)
						_cubicSplineWindow.Close();
				}
				var newAP = SettingsModel.SlopeType == SlopeTypes.AlphaPlane;
				if (oldAP != newAP)
				{
					SettingsModel.EnabledViews.IsEnabledSlope = !newAP;
					SettingsModel.EnabledViews.IsEnabledShot = !newAP;
					SettingsModel.EnabledViews.IsEnabledAlphaPlaneSearch = newAP;
					SettingsModel.EnabledViews.IsEnabledAlphaPlaneShot = newAP;
				}
			}
		}
		/// <summary>
		/// Null whenever no cubic-spline window is open.
		/// </summary>
		private CubicSplineWindow? _cubicSplineWindow;
		public ICommand ShowCubicSplineWindowCommand { get; }
		/// <summary>
		/// Creates the window lazily, and the Closed handler clears the field because a closed WPF
		/// window cannot be shown again. Repeated calls reuse the open window and call Show only
		/// when it is not already active.
		/// </summary>
		private void HandleShowCubicSplineWindow(string b)
		{
			if (_cubicSplineWindow is null)
			{
				_cubicSplineWindow = new CubicSplineWindow();
				_cubicSplineWindow.Closed += (sender, e) => { _cubicSplineWindow = null; };
			}
			_cubicSplineWindow.Topmost = true;
			if (!_cubicSplineWindow.IsActive)
				_cubicSplineWindow.Show();
		}
		public ICommand ShowTestEnableWindowCommand { get; }
		/// <summary>
		/// The dialog edits its own copy of EnabledViews, and the copy is written back only when
		/// the dialog returns true, so Exit or closing the window discards the edits.
		/// </summary>
		private void HandleShowTestEnableWindow(string b)
		{
			var window = new TestEnableWindow(this.SettingsModel);
			var retVal = window.ShowDialog();
			if (retVal == true)
			{
				this.SettingsModel.EnabledViews.Copy(window.EnabledViews);
			}
		}
		public ICommand IBiasEquationCommand { get; }
		/// <summary>
		/// Follows the same picker pattern as the divisor and slope pickers, with one entry per
		/// IBiasEquationTypes value.
		/// </summary>
		private void HandleIBiasEquation(string b)
		{
			var picker = new Picker() { Prompt = Properties.Resources.IBiasEquation };
			var convert = new IBiasEquationTypesToLabelConverter();
			foreach (object item in System.Enum.GetValues(typeof(IBiasEquationTypes)))
				picker.Items.Add(new PickerItem() { Text = convert.Convert(item, typeof(string), null, CultureInfo.CurrentCulture).ToString(), RetVal = item });
			var retVal = picker.ShowDialog();
			if (retVal == true)
			{
				SettingsModel.IBiasEquationType = (IBiasEquationTypes)picker.RetVal;
			}
		}
		public ICommand UpdateSlopeTableCommand { get;  }
		private void HandleUpdateSlopeTable(string b)
		{
			// Rebuilds the rows of the model's own collection from the current slope type.
			SlopeTypesHelpers.UpdateSlopeTableItems(SettingsModel.SlopeType, SettingsModel.SlopeTableItems);
		}

		public ICommand ToggleCTDirectionCommand { get; }
		/// <summary>
		/// Each CTDirections value names two sides. The argument "1" flips the first part between
		/// ToLine and ToObject and keeps the second part, and any other string flips the second
		/// part. For example, "1" turns ToLine_ToObject into ToObject_ToObject, and "2" turns
		/// ToLine_ToLine into ToLine_ToObject.
		/// </summary>
		private void HandleToggleCTDirection(string SideToToggleNum)
		{
			if (SideToToggleNum == "1")
			{
				switch (SettingsModel.CTDirection)
				{
					case SettingsModel.CTDirections.ToLine_ToLine:
						SettingsModel.CTDirection = SettingsModel.CTDirections.ToObject_ToLine;
						break;
					case SettingsModel.CTDirections.ToLine_ToObject:
						SettingsModel.CTDirection = SettingsModel.CTDirections.ToObject_ToObject;
						break;
					case SettingsModel.CTDirections.ToObject_ToLine:
						SettingsModel.CTDirection = SettingsModel.CTDirections.ToLine_ToLine;
						break;
					case SettingsModel.CTDirections.ToObject_ToObject:
						SettingsModel.CTDirection = SettingsModel.CTDirections.ToLine_ToObject;
						break;
				}
			}
			else
			{
				switch (SettingsModel.CTDirection)
				{
					case SettingsModel.CTDirections.ToLine_ToLine:
						SettingsModel.CTDirection = SettingsModel.CTDirections.ToLine_ToObject;
						break;
					case SettingsModel.CTDirections.ToLine_ToObject:
						SettingsModel.CTDirection = SettingsModel.CTDirections.ToLine_ToLine;
						break;
					case SettingsModel.CTDirections.ToObject_ToLine:
						SettingsModel.CTDirection = SettingsModel.CTDirections.ToObject_ToObject;
						break;
					case SettingsModel.CTDirections.ToObject_ToObject:
						SettingsModel.CTDirection = SettingsModel.CTDirections.ToObject_ToLine;
						break;
				}
			}
		}
		public ICommand ToggleNameplateFormatCommand { get; }
		private void HandleToggleNameplateFormat(string b)
		{
			// IEC becomes ANSI, and any other value becomes IEC.
			SettingsModel.NameplateFormat = SettingsModel.NameplateFormat == RtmsApp.Settings.NameplateFormats.IEC ? RtmsApp.Settings.NameplateFormats.ANSI : RtmsApp.Settings.NameplateFormats.IEC;
		}
		#region INotifyPropertyChanged
		/// <summary>
		/// Returns false and raises nothing when the default comparer finds the values equal.
		/// Otherwise it stores the value, runs onChanged and then raises PropertyChanged, in that
		/// order.
		/// </summary>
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

	/// <summary>
	/// Holds one row of the slope table. The flag properties and the Str twins are JsonIgnore, so
	/// Newtonsoft serializes only RowName, IBiasPu and GradientPct.
	/// </summary>
	public class SlopeTableItem : INotifyPropertyChanged
	{
		public void Copy(SlopeTableItem Src)
		{
			RowName = Src.RowName;
			IBiasPu = Src.IBiasPu;
			GradientPct = Src.GradientPct;
			DisableBias = Src.DisableBias;
			ReadOnlyBias = Src.ReadOnlyBias;
			ReadOnlyGradient = Src.ReadOnlyGradient;
		}
		/// <summary>
		/// Copies only the two numbers, so the target keeps its own row name and its disable and
		/// read-only flags.
		/// </summary>
		public void CopyUserEditable(SlopeTableItem Src)
		{
			IBiasPu = Src.IBiasPu;
			GradientPct = Src.GradientPct;
		}
		public string RowName
		{
			get => m_RowName;
			set => SetProperty(ref m_RowName, value);
		}
		private string m_RowName;
		/// <summary>
		/// Starts at -1 until a value is assigned or deserialized.
		/// </summary>
		private float m_IBiasPu = -1;
		public float IBiasPu
		{
			get => m_IBiasPu;
			set => SetProperty(ref m_IBiasPu, value);
		}
		#region String Workarounds
		[JsonIgnore]
		public string IBiasPuStr
		{
			// The getter formats with "g" in the current culture. The setter parses with the
			// current culture and ignores text that does not parse, so the field keeps its last
			// valid value: "0.3" stores 0.3f, while "abc" changes nothing. A successful parse
			// raises change notifications for both IBiasPu and IBiasPuStr.
			get => m_IBiasPu.ToString("g");
			set
			{
				if (float.TryParse(value, out var retVal))
					SetProperty(ref m_IBiasPu, retVal, nameof(IBiasPu));
			}
		}
		#endregion
		private float m_GradientPct = -1;
		public float GradientPct
		{
			get => m_GradientPct;
			set => SetProperty(ref m_GradientPct, value);
		}
		#region String Workarounds
		[JsonIgnore]
		public string GradientPctStr
		{
			// Works like IBiasPuStr and notifies both GradientPct and GradientPctStr.
			get => m_GradientPct.ToString("g");
			set
			{
				if (float.TryParse(value, out var retVal))
					SetProperty(ref m_GradientPct, retVal, nameof(GradientPct));
			}
		}
		#endregion
		private bool m_DisableBias;
		[JsonIgnore]
		public bool DisableBias
		{
			get => m_DisableBias;
			set => SetProperty(ref m_DisableBias, value);
		}
		private bool m_ReadOnlyBias;
		[JsonIgnore]
		public bool ReadOnlyBias
		{
			get => m_ReadOnlyBias;
			set => SetProperty(ref m_ReadOnlyBias, value);
		}
		bool m_ReadOnlyGradient;
		[JsonIgnore]
		public bool ReadOnlyGradient
		{
			get => m_ReadOnlyGradient;
			set => SetProperty(ref m_ReadOnlyGradient, value);
		}
		#region INotifyPropertyChanged
		/// <summary>
		/// Besides the property's own name, it also raises the name with "Str" appended, so a text
		/// box bound to IBiasPuStr or GradientPctStr refreshes when the numeric value changes.
		/// </summary>
		protected bool SetProperty<T>(ref T backingStore, T value, [CallerMemberName] string propertyName = "", Action? onChanged = null)
		{
			if (EqualityComparer<T>.Default.Equals(backingStore, value))
				return false;

			backingStore = value;
			onChanged?.Invoke();
			OnPropertyChanged(propertyName);
			OnPropertyChanged(propertyName + "Str");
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
