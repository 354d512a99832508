/*
 * View model for the stabilization test. It shows the currents, bias and differential values and
 * the pass/fail of whichever per-fault-type result matches SettingsModel.ActiveFaultType. When a
 * current-related setting changes in either model, it recalculates every fault type and re-raises
 * the bound properties. The play entry points pick a list of fault types, and PlayTests runs each
 * one on the driver: it computes the currents, validates them, applies them, then polls every 500
 * ms until abort, Finish, a simulated contact or a trip, and records Fail on a trip and Pass on
 * Finish. The polling loop and OnFinishButton share the m_bFinished flag. ActiveFaultType is
 * switched during a run and restored afterwards.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Input;
using RtmsApp.Driver;
using RtmsApp.LineDiff.Common;
using RtmsApp.Properties;
using RtmsApp.Settings;
using RtmsApp.Tools;

namespace RtmsApp.LineDiff.Stabilization
{
    class StabilizationViewModel : IDiffTestView, INotifyPropertyChanged
    {
        /// <summary>
        /// Shown on the abort button. While the driver reports IRIG time remaining, PlayTests
        /// replaces it with a seconds countdown, then sets it back.
        /// </summary>
        private string _abortButtonText = Resources.ABORT_Banner_Text;
        /// <summary>
        /// Set only by OnFinishButton and read by the polling loop in PlayTests. It is cleared
        /// before each fault type is applied and again after a Pass is recorded.
        /// </summary>
        private bool m_bFinished;
        public StabilizationViewModel(LineDiff.Settings.SettingsModel SettingsModel, StabilizationSettingsModel StabSettingsModel, StabilizationResultsModel StabResultsModel, IDriver Driver)
        {
            this.SettingsModel = SettingsModel;
            this.TestSettingsModel = StabSettingsModel;
            this.TestResultsModel = StabResultsModel;
            this.Driver = Driver;

            // The handlers below turn changes in the shared and test settings into recalculation
            // and re-raised notifications for the forwarded properties.
            SettingsModel.PropertyChanged += SettingsModel_PropertyChanged;
            TestSettingsModel.PropertyChanged += TestSettingsModel_PropertyChanged;
            // The pass/fail shown follows the active result, also when loaded data replaces it.
            foreach (var result in TestResultsModel.FaultTypeResults)
                result.PropertyChanged += (s, e) => { if (s == ActiveResult && e.PropertyName == nameof(PassFail)) OnPropertyChanged(nameof(PassFail)); };
            // Both commands ignore their string parameter.
            ToggleShowPrimaryCommand = new RelayCommand<string>(HandleToggleShowPrimary);
            ShowOptionsCommand = new RelayCommand<string>(HandleShowOptions);
        }
        
        /// <summary>
        /// The order matters. The active fault type is moved to an enabled one first, then all
        /// results are recomputed. PassFail is raised at the end because it is not re-raised when
        /// ActiveFaultType stays the same.
        /// </summary>
        public void OnViewLoaded()
        {
            SetActiveFaultTypeToFirstEnabled();
            CalculateAllFaultTypes();

            OnPropertyChanged(nameof(PassFail));
        }

        #region IDiffTestView Interface Implementation
        public LineDiff.Settings.SettingsModel SettingsModel { get; protected set; }
        public StabilizationSettingsModel TestSettingsModel { get; protected set; }
        public StabilizationResultsModel TestResultsModel { get; protected set; }
        public IDriver Driver { get; protected set; }

        /// <summary>
        /// These forward to ActiveResult and have no notifications of their own.
        /// SettingsModel_PropertyChanged raises them when the active fault type or a
        /// current-related setting changes.
        /// </summary>
        public VectorArray LocalInjectedCurrents => ActiveResult.LocalInjectedCurrents;
        public VectorArray LocalRelayCurrents => ActiveResult.LocalRelayCurrents;
        public VectorArray RemoteInjectedCurrents => ActiveResult.RemoteInjectedCurrents;
        public VectorArray RemoteRelayCurrents => ActiveResult.RemoteRelayCurrents;

        public ObservableCollection<float> IBias => ActiveResult.IBias;
        public ObservableCollection<float> IDiff => ActiveResult.IDiff;

        /// <summary>
        /// Writes into the active fault type's result, so during PlayTests it records the verdict
        /// for the fault type being run.
        /// </summary>
        public PassFailTypes PassFail { get { return ActiveResult.PassFail; } set { ActiveResult.PassFail = value; OnPropertyChanged(); } }
        #endregion IDiffTestView Interface Implementation

        /// <summary>
        /// Indexed by the enum's integer value, so FaultTypeResults must hold one entry per
        /// FaultTypes value at that position.
        /// </summary>
        public StabilizationPerFaultTypeResultsModel ActiveResult => TestResultsModel.FaultTypeResults[(int)SettingsModel.ActiveFaultType];

        public bool SupportsFinishButton => true;
        public bool SupportsFaultTypeButton => true;
        
        public PassFailTypes GetPassFailForFaultType(FaultTypes FT)
        {
            return TestResultsModel.FaultTypeResults[(int)FT].PassFail;
        }
        public PassFailTypes GetOverallPassFailType()
        {
            return GetOverallPassFailType(TestSettingsModel, TestResultsModel);
        }
        /// <summary>
        /// Static, so results can be judged without a view model. Only enabled fault types are
        /// collected. For example, with two enabled types marked Pass and Fail, the array passed to
        /// OverallPassFailConverter is {Pass, Fail}. If none are enabled, the array is empty and
        /// the converter decides.
        /// </summary>
        public static PassFailTypes GetOverallPassFailType(StabilizationSettingsModel Settings, StabilizationResultsModel Results)
        {
            // Instead of duplicating logic for deciding what the overall pass/fail result is,
            // here we collect the per-fault-type results and just let the converter decide.
            var Converter = new OverallPassFailConverter();

            var passFails = new List<object>();
            foreach(FaultTypes ft in Enum.GetValues(typeof(FaultTypes)))
                if (Settings.EnabledFaultTypes.IsFaultTypeEnabled(ft))
                    passFails.Add(Results.FaultTypeResults[(int)ft].PassFail);

            return (PassFailTypes)Converter.Convert(passFails.ToArray(), typeof(PassFailTypes), null, System.Globalization.CultureInfo.CurrentCulture);
        }

        public string TestName
        {
            get { return TestSettingsModel.TestName; }
            set { TestSettingsModel.TestName = value; }
        }

        public EnabledFaultTypes EnabledFaultTypes => TestSettingsModel.EnabledFaultTypes;

        public BinaryInputSettingsModel BinaryInput => TestSettingsModel.BinaryInput;

        public string AbortButtonText
        {
            get => _abortButtonText;
            set => SetProperty(ref _abortButtonText, value);
        }

        /// <summary>
        /// A change of active fault type only re-raises notifications, because every fault type was
        /// already calculated. A change to a winding current, CT ratio, full load current or phase
        /// sequence recalculates all fault types, but re-raises only the four current arrays.
        /// </summary>
        private void SettingsModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(SettingsModel.ActiveFaultType):
                    OnPropertyChanged(nameof(LocalInjectedCurrents));
                    OnPropertyChanged(nameof(LocalRelayCurrents));
                    OnPropertyChanged(nameof(RemoteInjectedCurrents));
                    OnPropertyChanged(nameof(RemoteRelayCurrents));
                    OnPropertyChanged(nameof(IBias));
                    OnPropertyChanged(nameof(IDiff));
                    OnPropertyChanged(nameof(PassFail));
                    break;
                case nameof(SettingsModel.W1Current):
                case nameof(SettingsModel.W2Current):
                case nameof(SettingsModel.CTRatioLocalPrimaryA):
                case nameof(SettingsModel.CTRatioLocalSecondaryA):
                case nameof(SettingsModel.CTRatioRemotePrimaryA):
                case nameof(SettingsModel.CTRatioRemoteSecondaryA):
                case nameof(SettingsModel.FullLoadCurrentA):
                case nameof(SettingsModel.PhaseSequenceType):
                    CalculateAllFaultTypes();
                    OnPropertyChanged(nameof(LocalInjectedCurrents));
                    OnPropertyChanged(nameof(LocalRelayCurrents));
                    OnPropertyChanged(nameof(RemoteInjectedCurrents));
                    OnPropertyChanged(nameof(RemoteRelayCurrents));
                    break;
            }
        }
        private void TestSettingsModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // StabIPct changes the injected currents of every fault type, so all of them are
                // recalculated.
                case nameof(StabilizationSettingsModel.StabIPct):
                    CalculateAllFaultTypes();
                    OnPropertyChanged(nameof(LocalInjectedCurrents));
                    OnPropertyChanged(nameof(LocalRelayCurrents));
                    OnPropertyChanged(nameof(RemoteInjectedCurrents));
                    OnPropertyChanged(nameof(RemoteRelayCurrents));
                    break;
                // The name box and the toolbar show the test name as loaded or set by a script.
                case nameof(StabilizationSettingsModel.TestName):
                    OnPropertyChanged(nameof(TestName));
                    break;
            }
        }


        #region Commands, Play and Finish Buttons

        public void CalculateAllFaultTypes()
        {
            // Recalculates the results of all fault types at once from the test settings.
            TestResultsModel.UpdateFromSettings(TestSettingsModel);
        }

        public ICommand ToggleShowPrimaryCommand { get; }
        private void HandleToggleShowPrimary(string b)
        {
            TestSettingsModel.IsShowPrimary = !TestSettingsModel.IsShowPrimary;
        }

        public ICommand ShowOptionsCommand { get; }
        private void HandleShowOptions(string b)
        {
            // The dialog edits the given models directly. After OK, the enabled set may have
            // changed, so the active fault type is checked again.
            var w = new StabilizationOptionsWindow(TestSettingsModel, SettingsModel);
            if(w.ShowDialog() == true)
                SetActiveFaultTypeToFirstEnabled();
        }

        private void SetActiveFaultTypeToFirstEnabled()
        {
            // Only moves the selection when the current type has been disabled. The current type
            // is passed as the fallback for GetFirstEnabledOrDefault.
            if (!TestSettingsModel.EnabledFaultTypes.IsFaultTypeEnabled(SettingsModel.ActiveFaultType))
                SettingsModel.ActiveFaultType = TestSettingsModel.EnabledFaultTypes.GetFirstEnabledOrDefault(SettingsModel.ActiveFaultType);
        }

        public void OnPlayButton()
        {
            // Saved because PlayTests switches ActiveFaultType for each run, and restored so the
            // view returns to where the user was.
            var PrevFaultType = SettingsModel.ActiveFaultType;
            var FaultTypesToRun = new List<FaultTypes> { SettingsModel.ActiveFaultType };

            PlayTests(FaultTypesToRun);
            SettingsModel.ActiveFaultType = PrevFaultType;
        }
        public void OnPlayAll()
        {
            var PrevFaultType = SettingsModel.ActiveFaultType;
            // Enabled fault types, run in enum order.
            var FaultTypesToRun = Enum.GetValues(typeof(FaultTypes)).Cast<FaultTypes>().Where(x => EnabledFaultTypes.IsFaultTypeEnabled(x)).ToList();

            PlayTests(FaultTypesToRun);
            SettingsModel.ActiveFaultType = PrevFaultType;
        }
        public void OnPlayAllRemaining()
        {
            var PrevFaultType = SettingsModel.ActiveFaultType;
            // Reruns every enabled type that has not passed, so both Fail and Empty results are
            // played again.
            var FaultTypesToRun = Enum.GetValues(typeof(FaultTypes)).Cast<FaultTypes>().Where(x => EnabledFaultTypes.IsFaultTypeEnabled(x) && (GetPassFailForFaultType(x) != PassFailTypes.Pass)).ToList();

            PlayTests(FaultTypesToRun);
            SettingsModel.ActiveFaultType = PrevFaultType;
        }

        private void PlayTests(List<FaultTypes> FaultTypesToRun)
        {
            // LineDiff_StartTest and LineDiff_EndTest bracket the whole run. EndTest receives the
            // overall result of all enabled types, including those not played this time.
            Driver.LineDiff_StartTest(Views.Stabilization.ToString());
            Driver.Configure(BinaryInput, 6);

            foreach (var FaultType in FaultTypesToRun)
            {
                // Switching first makes LocalInjectedCurrents, RemoteInjectedCurrents and PassFail
                // refer to this fault type's result.
                SettingsModel.ActiveFaultType = FaultType;
                PassFail = PassFailTypes.Empty;

                // Calculate and Apply Vector Currents.
                LineDiffController.DiffMath.CalcStabCurrents(FaultType, TestSettingsModel.StabIPct, LocalInjectedCurrents, RemoteInjectedCurrents);

                // Built from the first three entries of the local array followed by the first
                // three of the remote array.
                VectorArray VA = new VectorArray();
                VA.Append(LocalInjectedCurrents, 0, 3, true);
                VA.Append(RemoteInjectedCurrents, 0, 3, true);

                // If validation fails, only the status text is set. This type's PassFail stays
                // Empty and the loop moves on to the next type.
                if (!Driver.ValidateCurrentVectors(VA))
                    App.LineDiffController.LineDiff_SetStatusText(Resources.Status_ErrorTestValuesExceedMaxCurrent);
                else
                {
                    m_bFinished = false;
                    bool IsTripped = false;
                    // ConcatWriteData(true) and ConcatWriteData(false) bracket the ApplyVectors
                    // call.
                    Driver.ConcatWriteData(true);
                    Driver.ApplyVectors(VA, null, TestSettingsModel.IsPhaseResetEnabled, SettingsModel.PrefaultTimeMs, 0.01f);
                    Driver.ConcatWriteData(false);

                    // Process
                    while (!Driver.IsAborted && !m_bFinished && !Driver.IsSimulateContact && !IsTripped)
                    {
                        int ms = Driver.IrigMsRemaining;
                        if (ms > 0)
                            AbortButtonText = string.Format(Resources.Abort_IRIGCountDown_SecondsRemaining_Fmt, ms / 1000);
                        else
                            AbortButtonText = Resources.ABORT_Banner_Text;

                        Thread.Sleep(500);

                        // Trip Monitoring is handled by the Device!!!
                        IsTripped = Driver.QuickGetMonitor();

                        Driver.DoGetPresentValues();
                    }

                    // Abort is checked first and breaks out of the fault type loop, so the
                    // remaining types are not run, but EndTest is still called. A trip is checked
                    // before Finish, so a trip together with Finish records Fail.
                    if (Driver.IsAborted)
                    {
                        PassFail = PassFailTypes.Empty;
                        break;
                    }
                    else if (IsTripped)
                    {
                        PassFail = PassFailTypes.Fail;
                        Driver.ResetTimer();
                    }
                    else if (Driver.IsSimulateContact)
                    {
                        PassFail = PassFailTypes.Fail;
                        // Cleared so the next fault type's polling loop is not ended straight
                        // away.
                        Driver.IsSimulateContact = false;
                    }
                    else if(m_bFinished)
                    {
                        PassFail = PassFailTypes.Pass;
                        m_bFinished = false;
                    }

                    // Outputs are switched off only when the run was not aborted.
                    if(!Driver.IsAborted)
                        Driver.AllOffWithIRIG();
                }
            }

            Driver.LineDiff_EndTest(Views.Stabilization.ToString(), GetOverallPassFailType(), TestName);
        }

        /// <summary>
        /// Only sets the flag. PlayTests notices it at its next poll, up to 500 ms later, and
        /// records Pass.
        /// </summary>
        public void OnFinishButton()
        {
            m_bFinished = true;
        }

        public void DeleteActiveResults()
        {
            // Each item carries the Action to run, and the picked one is invoked.
            var w = new Controls.Picker()
            {
                Items =
                {
                    new Controls.PickerItem { Text = $"{Resources.ActiveFaultTypeOnly}", RetVal = (Action)(() => { ActiveResult.Init(); }), TextBrush = System.Windows.Media.Brushes.Black },
                    new Controls.PickerItem { Text = $"{Resources.AllFaultTypes}", RetVal = (Action)(() => { TestResultsModel.Init(); }), TextBrush = System.Windows.Media.Brushes.Black },
                }
            };

            if (w.ShowDialog() == true)
            {
                ((Action)w.RetVal).Invoke();
                // Raised because clearing results can change the verdict shown for the active
                // fault type.
                OnPropertyChanged(nameof(PassFail));
            }
        }
        public void DeleteAllResults()
        {
            TestResultsModel.Init();
            OnPropertyChanged(nameof(PassFail));
        }
        #endregion Commands, Play and Finish Buttons

        #region Notification Helpers
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged only when the stored value actually changes, after running the
        /// optional onChanged callback.
        /// </summary>
        protected bool SetProperty<T>(ref T backingStore, T value, [CallerMemberName]string propertyName = "", Action onChanged = null)
        {
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            backingStore = value;
            onChanged?.Invoke();
            OnPropertyChanged(propertyName);
            return true;
        }
        protected void OnPropertyChanged([CallerMemberName]string propertyName = "") => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        #endregion Notification Helpers
    }
}
