/*
 * Drives the line-differential pickup test for either the local or the remote side. It shows the
 * result rows of the enabled fault types, and its play entry points choose rows: one picked in a
 * dialog, all enabled rows, or those not yet passed. PlayTests then runs one current ramp per row
 * through the driver. Each ramp carries a per-row PickupCallbackInfo as callback data.
 * BinarySearchRampCalcCallback narrows the pickup current between 85% and 120% of the setting and
 * writes the found value and trip status into the row, while TestExecUIUpdateCallback updates the
 * abort button text. After the loop the driver is told the test ended and is given the overall
 * verdict of the enabled rows.
 */
using MeggerSpace;
using RtmsApp.Controls;
using RtmsApp.Driver;
using RtmsApp.LineDiff.Common;
using RtmsApp.LineDiff.Settings;
using RtmsApp.Properties;
using RtmsApp.Settings;
using RtmsApp.Tools;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using System.Windows.Media;

namespace RtmsApp.LineDiff.Pickup
{
    class PickupViewModel : IDiffTestView, INotifyPropertyChanged
    {
        public SettingsModel SettingsModel { get; protected set; }
        public PickupSettingsModel TestSettingsModel { get; protected set; }
        public PickupResultsModel TestResultsModel { get; protected set; }
        public IDriver Driver { get; protected set; }

        /// <summary>
        /// The row list is built here and again on view load and after the options dialog is
        /// accepted, so it follows changes to the enabled fault types.
        /// </summary>
        public PickupViewModel(SettingsModel SettingsModel, PickupSettingsModel PkpSettingsModel, PickupResultsModel PkpResultsModel,
            IDriver Driver)
        {
            this.SettingsModel = SettingsModel;
            this.TestSettingsModel = PkpSettingsModel;
            this.TestResultsModel = PkpResultsModel;
            this.Driver = Driver;
            this.ShowOptionsCommand = new RelayCommand<string>(HandleShowOptions);
            // The name box and the toolbar show the test name as loaded or set by a script.
            TestSettingsModel.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(TestName)) OnPropertyChanged(nameof(TestName)); };
            UpdateVisibleFaultTypeResults();
        }

        /// <summary>
        /// Both toolbar capabilities are fixed off; OnFinishButton accordingly does nothing.
        /// </summary>
        public bool SupportsFinishButton
        {
            get { return false; }
        }

        public bool SupportsFaultTypeButton
        { get { return false; } }

        public string TestName
        {
            get => TestSettingsModel.TestName;
            set => TestSettingsModel.TestName = value;
        }

        public EnabledFaultTypes EnabledFaultTypes { get => TestSettingsModel.EnabledFaultTypes; }

        public ObservableCollection<PickupPerFaultTypeResultsModel> FaultTypeResults { get; protected set; }
        public BinaryInputSettingsModel BinaryInput { get => TestSettingsModel.BinaryInput; }
        public void OnViewLoaded()
        {
            UpdateVisibleFaultTypeResults();
        }
        private void UpdateVisibleFaultTypeResults()
        {
            // Replaces the whole collection rather than editing it. The explicit notification is
            // what makes bindings pick up the new instance. Rows are ordered by fault type.
            FaultTypeResults = new ObservableCollection<PickupPerFaultTypeResultsModel>(
                    TestResultsModel.FaultTypeResults
                    .Where(x => TestSettingsModel.EnabledFaultTypes.IsFaultTypeEnabled(x.FaultType))
                    .OrderBy(x => x.FaultType)
                );
            OnPropertyChanged(nameof(FaultTypeResults));
        }
        #region main window controls
        public void OnPlayButton()
        {
            // The picker is a window, so it is built and shown on the UI thread through
            // App.DispatchInvoke, while the test itself runs on the calling thread. A cancelled
            // dialog returns null, and then nothing runs.
            List<PickupPerFaultTypeResultsModel> RowsToRun = App.DispatchInvoke(() =>
            {
                return DoTestsPicker();
            });
            if (RowsToRun != null && RowsToRun.Count > 0)
            {
                PlayTests(RowsToRun);
            }
        }
        private List<PickupPerFaultTypeResultsModel> DoTestsPicker()
        {
            List<PickupPerFaultTypeResultsModel> RowsToRun = null;
            Picker Picker = new Picker();
            FaultTypesToLabelConverter FTConverter = new FaultTypesToLabelConverter();
            PassFailColorConverter PFConverter = new PassFailColorConverter();
            // Items follow the order of the results list without sorting. Each item is labelled in
            // the configured fault label style and coloured by the row's current verdict.
            foreach (PickupPerFaultTypeResultsModel ftr in TestResultsModel.FaultTypeResults)
            {
                if (TestSettingsModel.EnabledFaultTypes.IsFaultTypeEnabled(ftr.FaultType))
                {
                    Picker.Items.Add(new PickerItem() {
                        Text = FTConverter.Convert(new object[] { ftr.FaultType, SettingsModel.FaultLabelType }, typeof(string), null,
                        CultureInfo.CurrentCulture).ToString(),
                        RetVal = ftr,
                        TextBrush = (Brush)PFConverter.Convert(ftr.PassFail, typeof(Brush), null, CultureInfo.CurrentCulture)
                    });
                }
            }
            if (Picker.ShowDialog() == true)
            {
                // The picker returns a single choice, so at most one row is run.
                RowsToRun = new List<PickupPerFaultTypeResultsModel>() { (PickupPerFaultTypeResultsModel)Picker.RetVal };
            }
            return RowsToRun;
        }
        public void OnPlayAll()
        {
            List<PickupPerFaultTypeResultsModel> RowsToRun = TestResultsModel.FaultTypeResults
                .Where(x => TestSettingsModel.EnabledFaultTypes.IsFaultTypeEnabled(x.FaultType))
                .OrderBy(x => x.FaultType)
                .ToList();
            PlayTests(RowsToRun);
        }
        public void OnPlayAllRemaining()
        {
            // Rows with Fail or Empty verdicts are both rerun; only Pass rows are skipped.
            List<PickupPerFaultTypeResultsModel> rowsToRun = TestResultsModel.FaultTypeResults
                .Where(x => x.PassFail != PassFailTypes.Pass && TestSettingsModel.EnabledFaultTypes.IsFaultTypeEnabled(x.FaultType))
                .OrderBy(x => x.FaultType)
                .ToList();
            PlayTests(rowsToRun);
        }
        public void OnFinishButton()
        {
            // not supported.
        }
        public PassFailTypes GetPassFailForFaultType(FaultTypes FT)
        {
            // Disabled types are not filtered here. A fault type without a result row gives Empty.
            return TestResultsModel.FaultTypeResults.FirstOrDefault(x => x.FaultType == FT)?.PassFail ?? PassFailTypes.Empty;
        }
        public PassFailTypes GetOverallPassFailType()
        {
            return GetOverallPassFailType(this.TestSettingsModel, this.TestResultsModel);
        }
        /// <summary>
        /// Static so a verdict can be computed for any settings/results pair. Only enabled fault
        /// types count. The verdicts are boxed into an object array because the multi-value
        /// converter takes its inputs that way.
        /// </summary>
        public static PassFailTypes GetOverallPassFailType(PickupSettingsModel Settings, PickupResultsModel Results)
        {
            OverallPassFailConverter converter = new OverallPassFailConverter();
            var vals = Results.FaultTypeResults
                        .Where(x => Settings.EnabledFaultTypes.IsFaultTypeEnabled(x.FaultType))
                        .Select(ftr => (object)ftr.PassFail).ToArray();
            return (PassFailTypes)converter.Convert(vals, typeof(PassFailTypes),
                        null, CultureInfo.CurrentCulture);
        }
        public void DeleteActiveResults()
        {
            // Resets the whole results model, so deleting active and all results do the same
            // thing.
            this.TestResultsModel.Init();
        }
        public void DeleteAllResults()
        {
            DeleteActiveResults();
        }
        public ICommand ShowOptionsCommand { get; }
        private void HandleShowOptions(string b)
        {
            var optionsWindow = new PickupOptionsWindow(TestSettingsModel, SettingsModel);
            if (optionsWindow.ShowDialog() == true)
            {
                // The list is rebuilt only when the dialog reports acceptance.
                UpdateVisibleFaultTypeResults();
            }
        }

        #endregion

        /// <summary>
        /// Per-row ramp state shared between PlayTests and the ramp callbacks. Operate is the
        /// current shot value, LastTrip the lowest value seen to trip, and BSP1/BSP2 the lower
        /// (no-trip) and upper (trip) bounds of the search.
        /// </summary>
        private class PickupCallbackInfo
        {
            public PickupPerFaultTypeResultsModel Row;
            public float Operate, LastTrip;
            public float RampStart, RampIncrement, RampStop;
            public float BSP1, BSP2;
        }

        private void PlayTests(List<PickupPerFaultTypeResultsModel> RowsToRun)
        {
            // The view name passed at start and end selects the local or remote pickup variant.
            Driver.LineDiff_StartTest(TestSettingsModel.IsLocal ? Views.Pickup_Local.ToString() : Views.Pickup_Remote.ToString());
            Driver.Configure(this.BinaryInput, 6);

            // The fault duration is computed once and shared by the validation and by every ramp.
            float FaultDurationMs = LineDiffController.DiffMath.CalcTimingFaultDurationMs();

            // The ramp runs in amps: a per-unit setting goes through ToAmps, with the local or
            // remote side. An amps setting is used as set.
            float UnitAdjustedPickup = LineDiffController.NPData.LineDiffSettings.PickupUnit == PickupUnitTypes.PerUnit ? 
                            LineDiffController.DiffMath.ToAmps(LineDiffController.NPData.LineDiffSettings.Pickup,
                                TestSettingsModel.IsLocal) : LineDiffController.NPData.LineDiffSettings.Pickup;

            foreach (PickupPerFaultTypeResultsModel row in RowsToRun)
            {
                Driver.IsSimulateContact = false;
                row.TripStatus = TripStatusTypes.TestInProgress;
                row.PickupSetting = SettingsModel.Pickup;
                // The ramp spans 85% to 120% of the pickup, with an increment of 1% of the pickup
                // but never below 0.001. For example, a 1.0 A pickup gives start 0.85, stop 1.2
                // and increment 0.01, and the binary search stops once its bounds are closer than
                // that increment.
                var cb = new PickupCallbackInfo()
                {
                    Row = row,
                    RampStart = UnitAdjustedPickup * 0.85f,
                    RampIncrement = System.Math.Max(UnitAdjustedPickup / 100f, 0.001f),
                    RampStop = UnitAdjustedPickup * 1.2f,
                };
                VectorArray prefaultSetA = new VectorArray(3);
                VectorArray prefaultSetB = new VectorArray(3);
                // Balanced three-phase stabilizing currents at the prefault level. The same six
                // channels serve as both prefault and post-fault output.
                LineDiffController.DiffMath.CalcStabCurrents(FaultTypes.FT_ABC, this.SettingsModel.PrefaultLevelPct,
                            prefaultSetA, prefaultSetB);
                // Six channels: test set A's three vectors, then set B's. CalcPickupVectors builds
                // its arrays the same way.
                VectorArray prePostFaultChs = new VectorArray(0);
                prePostFaultChs.Append(prefaultSetA, 0, 3, true);
                prePostFaultChs.Append(prefaultSetB, 0, 3, true);
                // A row whose ramp start, ramp stop or prefault currents fail the driver's current
                // check is reset to empty, and the loop moves on to the next row without running
                // it.
                if (ValidateCurrentsForRow(cb, FaultDurationMs) == false ||
                        Driver.ValidateCurrentVectors(prePostFaultChs, this.SettingsModel.PrefaultTimeMs) == false)
                {
                    App.LineDiffController.LineDiff_SetStatusText(RtmsApp.Properties.Resources.Status_ErrorTestValuesExceedMaxCurrent);
                    row.Init();
                    continue;
                }
                VectorArray dcChs = new VectorArray(6);
                dcChs.AllOnOff(false);
                DriverTestExecution ex = new DriverTestExecution(Driver);
                // DoRamp calls the increment callback for each shot with the row's
                // PickupCallbackInfo. The callback sets the next fault currents or clears Continue
                // to end the ramp.
                ex.DoRamp(new DriverRampTestExecutionParams()
                {
                    PrefaultCurrents = prePostFaultChs,
                    PostFaultCurrents = prePostFaultChs,
                    PreTestPrefaultMs = this.SettingsModel.PrefaultTimeMs,
                    FaultMs = (int)FaultDurationMs,
                    OnUIUpdateCallback = TestExecUIUpdateCallback,
                    OnRampIncrementCallback = BinarySearchRampCalcCallback,
                    CallbackData = cb,
                    IsPhaseResetEnabled = TestSettingsModel.IsPhaseResetEnabled
                });
                // An abort clears the current row and stops the loop, so later rows are not run;
                // LineDiff_EndTest below is still called.
                if (Driver.IsAborted == true)
                {
                    row.TripStatus = TripStatusTypes.NotDefinedOrTested;
                    row.PickupA = 0;
                    break;
                }
                if (Driver.IsAborted == false)
                {
                    // Outputs are switched off after each completed row, before the next row's
                    // ramp starts.
                    Driver.AllOff();
                }
            } // /foreach
            // The overall verdict is taken after the loop, so it covers every enabled row,
            // including rows this run did not touch.
            Driver.LineDiff_EndTest(TestSettingsModel.IsLocal ? Views.Pickup_Local.ToString() : Views.Pickup_Remote.ToString(),
                GetOverallPassFailType(),
                TestName);
        }
        private void TestExecUIUpdateCallback(DriverShotTestExecutionCallbackInfo e)
        {
            // States not listed leave the abort button text unchanged.
            switch (e.State)
            {
                case DriverTestExecutionState.IRIG:
                    // The IRIG countdown arrives in milliseconds and is divided by 1000 for a
                    // seconds display; the prefault countdown is shown in milliseconds.
                    AbortButtonText = string.Format(Resources.Abort_IRIGCountDown_SecondsRemaining_Fmt, e.TimeRemainingOrElapsedMs / 1000);
                    break;
                case DriverTestExecutionState.Prefault:
                    AbortButtonText = string.Format(Resources.Abort_PrefaultCountdown_MsRemaining_Fmt, e.TimeRemainingOrElapsedMs);
                    break;
                case DriverTestExecutionState.Fault:
                    AbortButtonText = Resources.ABORT_Banner_Text;
                    break;
                case DriverTestExecutionState.Done:
                    AbortButtonText = Resources.ABORT_Banner_Text;
                    break;
            }
        }
        /// <summary>
        /// Returns six fault vectors, test set A's three then set B's, for the given operate value
        /// and side.
        /// </summary>
        private VectorArray CalcPickupVectors(FaultTypes FaultType, float Operate, bool IsLocal)
        {
            VectorArray setA = new VectorArray(3);
            VectorArray setB = new VectorArray(3);
            LineDiffController.DiffMath.CalcPickupCurrents(FaultType, Operate, setA, setB, IsLocal);
            var faultCurrents = new VectorArray(0);
            faultCurrents.Append(setA, 0, 3, true);
            faultCurrents.Append(setB, 0, 3, true);
            return faultCurrents;
        }
        private void LinearRampCalcCallback(DriverRampTestIncrementCallbackInfo e)
        {
            PickupCallbackInfo cb = e.CallbackData as PickupCallbackInfo;
            if (cb != null)
            {
                switch (e.State)
                {
                    case DriverRampTestExecutionState.Start:
                        cb.Operate = cb.RampStart;
                        cb.Row.PickupA = cb.Operate;
                        e.FaultCurrents = CalcPickupVectors(cb.Row.FaultType, cb.Operate, TestSettingsModel.IsLocal);
                        break;
                    case DriverRampTestExecutionState.Increment:
                        if (cb.Operate == cb.RampStop)
                        {
                            e.Continue = false;
                            return;
                        }
                        if (e.IsContactClosed == true)
                        {
                            e.Continue = false;
                            return;
                        }
                        if (cb.RampStop > cb.RampStart)
                        {
                            cb.Operate = System.Math.Min(cb.Operate + Math.Abs(cb.RampIncrement), cb.RampStop);
                        }
                        else
                        {
                            cb.Operate = System.Math.Max(cb.Operate - Math.Abs(cb.RampIncrement), cb.RampStop);
                        }
                        cb.Row.PickupA = cb.Operate;
                        e.FaultCurrents = CalcPickupVectors(cb.Row.FaultType, cb.Operate, TestSettingsModel.IsLocal);
                        break;
                }
            }
            else
            {
                e.Continue = false;
            }
        }
        /// <summary>
        /// Bisects between the ramp start, which should not trip, and the ramp stop, which should.
        /// IsContactClosed on an Increment reports the result of the previous shot. A trip at the
        /// start ends with a Trip at the start value, and no trip at the stop ends with NoTrip.
        /// Otherwise each shot moves one bound to the shot value and the next shot is the midpoint,
        /// until the bounds are closer than RampIncrement.
        /// </summary>
        private void BinarySearchRampCalcCallback(DriverRampTestIncrementCallbackInfo e)
        {
            PickupCallbackInfo cb = e.CallbackData as PickupCallbackInfo;
            if (cb != null)
            {
                switch (e.State)
                {
                    // The first shot is always the ramp start.
                    case DriverRampTestExecutionState.Start:
                        cb.BSP1 = cb.RampStart;
                        cb.BSP2 = cb.RampStop;
                        cb.Operate = cb.RampStart;
                        cb.Row.PickupA = cb.Operate;
                        Driver.LogMsg(string.Format("PickupBinarySearch - Start: {0}; "
                                + "Stop: {1}; First shot: {2}", cb.RampStart, cb.RampStop, cb.Operate));
                        e.FaultCurrents = CalcPickupVectors(cb.Row.FaultType, cb.Operate, TestSettingsModel.IsLocal);
                        break;
                    case DriverRampTestExecutionState.Increment:
                        string LogMsg;
                        // A trip on the first shot means pickup is at or below the ramp start. The
                        // start value is recorded as the pickup and no further currents are set.
                        if (e.IsContactClosed == true && cb.Operate == cb.RampStart)
                        {
                            e.Continue = false;
                            cb.Row.PickupA = cb.Operate;
                            cb.Row.TripStatus = TripStatusTypes.Trip;
                            App.LineDiffController.LineDiff_SetStatusText(RtmsApp.Properties.Resources.BinarySearch_OperationOnNOPPoint);
                            Driver.LogMsg(string.Format("PickupBinarySearch - Operate on NOP."));
                        }
                        else if (e.IsContactClosed == false && cb.Operate == cb.RampStart)
                        {
                            // No trip at the start, so the second shot goes straight to the ramp
                            // stop to confirm that a trip is reachable at all.
                            cb.Operate = cb.RampStop;
                            cb.Row.PickupA = cb.Operate;
                            LogMsg = "NOP @ Start -> Testing Ramp Stop";
                            Driver.LogMsg(string.Format("PickupBinarySearch - {0} -> new test value = {1}.", LogMsg, cb.Operate));
                            e.FaultCurrents = CalcPickupVectors(cb.Row.FaultType, cb.Operate, TestSettingsModel.IsLocal);
                        }
                        else if (e.IsContactClosed == false && cb.Operate == cb.RampStop)
                        {
                            // No trip even at 120% of the setting. The row is NoTrip, and PickupA
                            // stays at the stop value from the previous branch.
                            e.Continue = false;
                            cb.Row.TripStatus = TripStatusTypes.NoTrip;
                            App.LineDiffController.LineDiff_SetStatusText(RtmsApp.Properties.Resources.BinarySearch_NoOperationOnOperatePoint);
                            Driver.LogMsg(string.Format("PickupBinarySearch - No Operate on OP."));
                        }
                        else if (Math.Abs(cb.BSP1 - cb.BSP2) < cb.RampIncrement)
                        {
                            // Converged: the bounds are within one increment, and PickupA becomes
                            // the lowest value that tripped.
                            e.Continue = false;
                            // The last midpoint shot counts too: a trip there is the lowest trip.
                            if (e.IsContactClosed == true)
                                cb.LastTrip = cb.Operate;
                            cb.Row.PickupA = cb.LastTrip;
                            cb.Row.TripStatus = TripStatusTypes.Trip;
                            Driver.LogMsg(string.Format("PickupBinarySearch - Finished - Difference between "
                                + "P1 and P2 < {0}. Last Trip: {1}.", cb.RampIncrement, cb.LastTrip));
                        }
                        else
                        {
                            // A trip lowers the upper bound and records the shot as the lowest
                            // trip so far; a non-trip raises the lower bound. Contact simulation
                            // is cleared after each trip.
                            if (e.IsContactClosed == true)
                            {
                                cb.LastTrip = cb.Operate;
                                cb.BSP2 = cb.Operate;
                                Driver.IsSimulateContact = false;
                                LogMsg = string.Format("OP @ {0} -> moving toward min", cb.LastTrip);
                            }
                            else
                            {
                                cb.BSP1 = cb.Operate;
                                LogMsg = "NOP -> moving toward max";
                            }
                            // Example with a 1.0 A setting: the start shot of 0.85 does not trip
                            // and the stop shot of 1.2 does, so BSP2 becomes 1.2 and the next shot
                            // is 0.85 + 0.35 / 2 = 1.025.
                            cb.Operate = cb.BSP1 + (cb.BSP2 - cb.BSP1) / 2;
                            cb.Row.PickupA = cb.Operate;
                            Driver.LogMsg(string.Format("PickupBinarySearch - {0} -> new test value = {1}.", LogMsg, cb.Operate));
                            e.FaultCurrents = CalcPickupVectors(cb.Row.FaultType, cb.Operate, TestSettingsModel.IsLocal);
                        }
                        break;
                }
            }
            else
            {
                e.Continue = false;
            }
        }
        /// <summary>
        /// The single &amp; evaluates both driver checks even when the first fails.
        /// </summary>
        private bool ValidateCurrentsForRow(PickupCallbackInfo cb, float FaultDurationMs)
        {
            // for pickup, validate start and stop on currents, don't worry about all increments between since they 'should' all be lower
            return Driver.ValidateCurrentVectors(CalcPickupVectors(cb.Row.FaultType, cb.RampStart, TestSettingsModel.IsLocal), FaultDurationMs) &
            Driver.ValidateCurrentVectors(CalcPickupVectors(cb.Row.FaultType, cb.RampStop, TestSettingsModel.IsLocal), FaultDurationMs);
        }
        #region INotifyPropertyChanged stuff
        /// <summary>
        /// Unlike ShotPointModel's version, propertyName comes before onChanged, so passing a
        /// callback here needs a named argument.
        /// </summary>
        protected bool SetProperty<T>(ref T backingStore, T value, [CallerMemberName] string propertyName = "", Action onChanged = null)
        {
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            backingStore = value;
            onChanged?.Invoke();
            OnPropertyChanged(propertyName);
            return true;
        }
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        private string _abortButtonText = Resources.ABORT_Banner_Text;
        /// <summary>
        /// The ramp's UI callback writes countdown text here during a test. SetProperty drops
        /// repeated identical values, so an unchanged countdown raises no event.
        /// </summary>
        public string AbortButtonText
        {
            get { return _abortButtonText; }
            set
            { SetProperty(ref _abortButtonText, value); }
        }
    }
}
