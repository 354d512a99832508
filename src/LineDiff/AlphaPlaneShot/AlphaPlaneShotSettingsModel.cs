/*
 * Holds the alpha plane shot test's editable settings: the shot points in Rows, the name, the
 * phase reset, the fault-type flags and the binary input. Through IFaultTypeTestSettings,
 * FaultTypeOptionsWindow edits EnabledFaultTypes and IsPhaseResetEnabled on it. Copy fills this
 * instance in place, so bound views keep their objects. Scalar setters raise PropertyChanged only
 * on a real change.
 */
using RtmsApp.LineDiff.Common;
using RtmsApp.Properties;
using RtmsApp.Settings;
using RtmsApp.Tools;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace RtmsApp.LineDiff.AlphaPlaneShot {

    /// <summary>
    /// Settings of the alpha plane shot test: the shot points in Rows.
    /// </summary>
    public class AlphaPlaneShotSettingsModel : INotifyPropertyChanged, IFaultTypeTestSettings {
        /// <summary>
        /// Null, empty and whitespace all count as no name in SetDefaultTestName.
        /// </summary>
        private string? _testName;
        private bool _isPhaseResetEnabled;
        private BinaryInputSettingsModel _binaryInput = new BinaryInputSettingsModel();

        public AlphaPlaneShotSettingsModel() {
            // The property initializers have already run, so EnabledFaultTypes is not null here.
            EnabledFaultTypes.IsEnabledN = false; // disabled by default
        }

        public EnabledFaultTypes EnabledFaultTypes { get; } = new EnabledFaultTypes();
        public ObservableCollection<AlphaPlaneShotRowSettingsModel> Rows { get; } = new ObservableCollection<AlphaPlaneShotRowSettingsModel>();

        public string? TestName { get => _testName; set => SetProperty(ref _testName, value); }
        public bool IsPhaseResetEnabled { get => _isPhaseResetEnabled; set => SetProperty(ref _isPhaseResetEnabled, value); }
        public BinaryInputSettingsModel BinaryInput { get => _binaryInput; set => SetProperty(ref _binaryInput, value); }

        public void Copy(AlphaPlaneShotSettingsModel Src) {
            TestName = Src.TestName;
            IsPhaseResetEnabled = Src.IsPhaseResetEnabled;
            // Copies into the existing flags object and raises no change event from this class.
            EnabledFaultTypes.Copy(Src.EnabledFaultTypes);
            BinaryInput.Copy(Src.BinaryInput);

            // Rows take the source count first so the indexed copy stays in range; existing row
            // objects are reused.
            CollectionHelpers.ResizeList(Rows, Src.Rows.Count, () => new AlphaPlaneShotRowSettingsModel());
            // Each row's Copy carries the source Guid, so results rows tied to a settings row by
            // Guid still match after the copy.
            for (int i = 0; i < Rows.Count; i++) {
                Rows[i].Copy(Src.Rows[i]);
            }
        }

        public void SetDefaultTestName() {
            // A user-entered name is kept.
            if (string.IsNullOrWhiteSpace(_testName))
                TestName = Resources.AlphaPlaneShotTest;
        }

        /// <summary>
        /// Equal values return false without notifying. Otherwise the value is stored, onChanged
        /// runs, and PropertyChanged is raised under the caller's property name.
        /// </summary>
        protected bool SetProperty<T>(ref T backingStore, T value, [CallerMemberName] string propertyName = "", Action? onChanged = null) {
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;
            backingStore = value;
            onChanged?.Invoke();
            OnPropertyChanged(propertyName);
            return true;
        }
        public event PropertyChangedEventHandler? PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "") => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
