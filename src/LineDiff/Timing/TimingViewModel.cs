/*
 * Runs a line-differential timing test from a WPF view. It filters the shared per-fault-type
 * result rows by the enabled fault types, and lets the user run one picked row, all enabled rows,
 * or only rows that have not passed. PlayTests takes each chosen row in turn: it derives expected
 * and maximum trip times from SettingsModel and builds prefault and fault current vectors for both
 * Ia and Ib. It then checks those vectors against the driver's current limits, fires one shot
 * through DriverTestExecution, and writes the measured trip time and trip status back into the
 * same row object. The shot's progress callback drives the abort button text and the live elapsed
 * fault time. FaultTypeResults is a filtered snapshot, rebuilt only at construction, on view load
 * and after the options dialog is accepted.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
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
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;

namespace RtmsApp.LineDiff.Timing
{
    /// <summary>
    /// Reports the finish and fault-type buttons as unsupported, so OnFinishButton does nothing.
    /// </summary>
    public class TimingViewModel : IDiffTestView, INotifyPropertyChanged
    {
        #region ctor
        public TimingViewModel(SettingsModel SettingsModel, TimingSettingsModel TimingSettingsModel, TimingResultsModel TimingResultsModel, IDriver Driver)
        {
            this.SettingsModel = SettingsModel;
            TestSettingsModel = TimingSettingsModel;
            TestResultsModel = TimingResultsModel;
            this.Driver = Driver;

            
            ShowOptionsCommand = new RelayCommand<String>(HandleShowOptions);
            // The name box and the toolbar show the test name as loaded or set by a script.
            TestSettingsModel.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(TestName)) OnPropertyChanged(nameof(TestName)); };

            // Builds the visible rows immediately, so the view has data to bind to before
            // OnViewLoaded runs.
            UpdateVisibleFaultTypeResults();

        }
        #endregion
        #region Properties
        public SettingsModel SettingsModel { get; protected set; }
        public TimingSettingsModel TestSettingsModel { get; protected set; }
        public TimingResultsModel TestResultsModel { get; protected set; }
        public IDriver Driver { get; protected set; }
        #endregion

        public bool SupportsFinishButton { get { return false; } }
        public bool SupportsFaultTypeButton { get { return false; } }
        /// <summary>
        /// The getter and setter both go through TestSettingsModel; change notification for this
        /// view model comes only from the forwarding handler subscribed in the constructor.
        /// </summary>
        public String TestName { get { return TestSettingsModel.TestName; } set { TestSettingsModel.TestName = value; } }

        #region EnabledFaultTypes
        public EnabledFaultTypes EnabledFaultTypes { get { return TestSettingsModel.EnabledFaultTypes; } }
        #endregion

        #region FaultTypeResults
        /// <summary>
        /// Replaced wholesale, not edited in place, so bindings depend on the PropertyChanged
        /// raised after each rebuild. Its rows are the same objects held by TestResultsModel, so
        /// row updates during a test show without a rebuild.
        /// </summary>
        public ObservableCollection<TimingPerFaultTypeResultsModel> FaultTypeResults { get;  protected set; }
        #endregion

        public BinaryInputSettingsModel BinaryInput { get { return TestSettingsModel.BinaryInput; } }

        #region AbortButtonText
        /// <summary>
        /// Starts as the plain banner; the shot callback swaps in countdown text and restores the
        /// banner on the Fault and Done states.
        /// </summary>
        private string _abortButtonText = Properties.Resources.ABORT_Banner_Text; 
        public string AbortButtonText
        {
            get => _abortButtonText;
            set => SetProperty(ref _abortButtonText, value);
        }
        #endregion

        public void OnViewLoaded()
        {
            UpdateVisibleFaultTypeResults();
        }

        //
        // Keep visible fault types in sync if they change
        //
        void UpdateVisibleFaultTypeResults()
        {
            // Example: if the results hold rows for three fault types and two are enabled, the
            // collection holds those two rows, sorted by FaultType.
            FaultTypeResults = new ObservableCollection<TimingPerFaultTypeResultsModel>(
                    TestResultsModel.FaultTypeResults.Where(x => TestSettingsModel.EnabledFaultTypes.IsFaultTypeEnabled(x.FaultType))
                                                     .OrderBy(x => x.FaultType)
            );

            OnPropertyChanged(nameof(FaultTypeResults));
        }


        #region Test execution methods
        /// <summary>
        /// The picker is shown through App.DispatchInvoke so the modal window is created on the UI
        /// dispatcher. A null or empty list means the user cancelled, and nothing runs.
        /// </summary>
        public void OnPlayButton()
        {
            // show popup to select the one result to execute
            List<TimingPerFaultTypeResultsModel> rowsToRun = App.DispatchInvoke(DoTestsPicker);
            if (rowsToRun != null && rowsToRun.Count > 0)
            {
                // execute the test now...
                PlayTests(rowsToRun);
            }

        }

        // Show the picker
        private List<TimingPerFaultTypeResultsModel> DoTestsPicker()
        {
            // Stays null unless the dialog returns true, which OnPlayButton treats as nothing to
            // run.
            List<TimingPerFaultTypeResultsModel> rowsToRun = null;

            var picker = new RtmsApp.Controls.Picker();
            // Populate picker with the enabled results
            var ftconverter = new FaultTypesToLabelConverter();
            var passFailConverter = new PassFailColorConverter();
            // Walks the rows in model order, unlike the sorted lists elsewhere. Each item's text
            // is the fault label in the global FaultLabelType, and its brush reflects the row's
            // current pass/fail.
            foreach (var r in TestResultsModel.FaultTypeResults)
            {
                if (TestSettingsModel.EnabledFaultTypes.IsFaultTypeEnabled(r.FaultType))
                {
                    picker.Items.Add(new PickerItem()
                    {
                        Text = ftconverter.Convert([r.FaultType, SettingsModel.FaultLabelType], typeof(String), null, System.Globalization.CultureInfo.CurrentCulture).ToString(),
                        RetVal = r,
                        TextBrush = passFailConverter.Convert(r.PassFail, typeof(System.Windows.Media.Brush), null, System.Globalization.CultureInfo.CurrentCulture) as System.Windows.Media.Brush
                    });
                }
            }

            // show the modal picker to pick single result
            var pickerResult = picker.ShowDialog();
            if (pickerResult == true)
            {
                rowsToRun = new List<TimingPerFaultTypeResultsModel>() { picker.RetVal as TimingPerFaultTypeResultsModel };
            }
            return rowsToRun;
        }

        /// <summary>
        /// Reruns every enabled row, whatever its previous result.
        /// </summary>
        public void OnPlayAll()
        {
            // execute the test now...
            var rowsToRun =
                TestResultsModel.FaultTypeResults.Where(x => TestSettingsModel.EnabledFaultTypes.IsFaultTypeEnabled(x.FaultType))
                                         .OrderBy(x => x.FaultType)
                                         .ToList();

            PlayTests(rowsToRun);
        }

        /// <summary>
        /// Selects enabled rows whose result is anything other than Pass, so failed and never-run
        /// rows are both included.
        /// </summary>
        public void OnPlayAllRemaining()
        {
            // execute the test now...
            var rowsToRun =
                TestResultsModel.FaultTypeResults.Where(x => x.PassFail != PassFailTypes.Pass && TestSettingsModel.EnabledFaultTypes.IsFaultTypeEnabled(x.FaultType))
                                         .OrderBy(x => x.FaultType)
                                         .ToList();
            PlayTests(rowsToRun);
        }

        public void OnFinishButton()
        {
            // noop, not supported by this test
        }

        /// <summary>
        /// A fault type without a result row gives Empty.
        /// </summary>
        public PassFailTypes GetPassFailForFaultType(FaultTypes FT) 
            => TestResultsModel.FaultTypeResults.FirstOrDefault(x => x.FaultType == FT)?.PassFail ?? PassFailTypes.Empty;

        /// <summary>
        /// Uses this view model's own settings and results models.
        /// </summary>
        public PassFailTypes GetOverallPassFailType() => GetOverallPassFailType(TestSettingsModel, TestResultsModel);

        /// <summary>
        /// Static so it can be called without a view model. Only enabled rows count; their PassFail
        /// values are boxed into an object array for OverallPassFailConverter to combine.
        /// </summary>
        public static PassFailTypes GetOverallPassFailType(TimingSettingsModel Settings, TimingResultsModel Results)
        {
            var converter = new OverallPassFailConverter();
            object[] collection =
                Results.FaultTypeResults.Where(x => Settings.EnabledFaultTypes.IsFaultTypeEnabled(x.FaultType))
                                        .Select(ftr => (object)ftr.PassFail)
                                        .ToArray();
            return (PassFailTypes)converter.Convert(collection, typeof(PassFailTypes), null, System.Globalization.CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// DeleteAllResults forwards here, so both clear the same single results model.
        /// </summary>
        public void DeleteActiveResults()
        {
            TestResultsModel.Init();
        }

        public void DeleteAllResults()
        {
            DeleteActiveResults();
        }
        #endregion

        #region ShowOptionsCommand
        /// <summary>
        /// The string argument passed to the command is ignored by HandleShowOptions.
        /// </summary>
        public ICommand ShowOptionsCommand { get; }
        private void HandleShowOptions(String s)
        {
            var optionsWindow = new TimingOptionsWindow(TestSettingsModel, SettingsModel);
            var dialogRetVal = optionsWindow.ShowDialog();

            // A cancelled dialog leaves the visible list as it was.
            if (dialogRetVal == true)
            {
                // Any new results are initialized by the settings window. Now we need to re-filter our visible results
                UpdateVisibleFaultTypeResults();
            }
        }
        #endregion
        #region Timing test execution
        /// <summary>
        /// The driver test is opened and closed under the local or remote timing view name chosen
        /// by IsLocal. LineDiff_EndTest runs even after an abort or after rows skipped for excess
        /// current.
        /// </summary>
        private void PlayTests(List<TimingPerFaultTypeResultsModel> RowsToRun)
        {
            Driver.LineDiff_StartTest(TestSettingsModel.IsLocal ? Views.Timing_Local.ToString() : Views.Timing_Remote.ToString());
            Driver.Configure(BinaryInput, 6);

            // Computed once, so every row in this run shares the same fault duration.
            float faultDurationMS = LineDiffController.DiffMath.CalcTimingFaultDurationMs();
            foreach (var tableRow in RowsToRun)
            {
                // Current to be applied in this test execution
                Driver.IsSimulateContact = false;
                tableRow.FaultCurrentPctIb = SettingsModel.ThroughFaultCurrentPct;
                // The configured trip time is floored at MIN_TRIP_TIME_MS and converted to
                // seconds; e.g. TripTimeMs 40 with a smaller minimum gives 0.04 s.
                tableRow.ExpectedTripTimeS = Math.Max(SettingsModel.MIN_TRIP_TIME_MS, SettingsModel.TripTimeMs) / 1000f;
                // Maximum equals expected plus the percentage tolerance plus the absolute
                // tolerance in ms. Example: 0.04 s, 10 % and 5 ms give 0.04 + 0.004 + 0.005 =
                // 0.049 s.
                tableRow.MaximumTripTimeS = tableRow.ExpectedTripTimeS + (tableRow.ExpectedTripTimeS * (SettingsModel.TripTimeTolerancePct / 100f)) + (SettingsModel.TripTimeToleranceAbs / 1000f);
                tableRow.MeasuredTripTimeS = 0;
                // Clearing the measured time and marking the row in progress lets the bound row
                // show the test running before the shot starts.
                tableRow.TripStatus = TripStatusTypes.TestInProgress;

                // Prefault currents
                VectorArray prefaultCurrentsIa = new VectorArray(3);
                VectorArray prefaultCurrentsIb = new VectorArray(3);
                // Prefault is always computed as a balanced three-phase (FT_ABC) load at
                // PrefaultLevelPct, whatever the row's fault type.
                LineDiffController.DiffMath.CalcStabCurrents(FaultTypes.FT_ABC, SettingsModel.PrefaultLevelPct, prefaultCurrentsIa, prefaultCurrentsIb);
                // Pre-test prefault: supply both Ia and Ib. The test execution will select the range for us
                VectorArray preTestPrefaultCurrents = new VectorArray(0);
                // The six vectors are concatenated with Ia first, then Ib, matching the layout
                // used for the fault currents.
                preTestPrefaultCurrents.Append(prefaultCurrentsIa, 0, 3, true);
                preTestPrefaultCurrents.Append(prefaultCurrentsIb, 0, 3, true);

                // Fault currents
                // Timing only provides currents for one side of the line (because we usually don't know which side the relay is on). So we have to calculate what the LineDiff units are doing for fault currents
                VectorArray faultCurrentsIa = new VectorArray(3);
                VectorArray faultCurrentsIb = new VectorArray(3);
                // Uses the row's own fault type and current percentage; IsLocal selects which line
                // end the computed currents represent.
                LineDiffController.DiffMath.CalcTimingCurrents(tableRow.FaultType, tableRow.FaultCurrentPctIb, faultCurrentsIa, faultCurrentsIb, TestSettingsModel.IsLocal);
                // Fault execution just accepts Ia, Ib
                VectorArray faultCurrents = new VectorArray(0);
                faultCurrents.Append(faultCurrentsIa, 0, 3, true);
                faultCurrents.Append(faultCurrentsIb, 0, 3, true);

                // Post-fault currents: nothing
                VectorArray postCurrents = new VectorArray(6); postCurrents.AllOnOff(false);

                // Validate that we are no higher than max amps in the test
                bool exceedsMaxCurrent = !Driver.ValidateCurrentVectors(faultCurrents, faultDurationMS)
                    || !Driver.ValidateCurrentVectors(preTestPrefaultCurrents, SettingsModel.PrefaultTimeMs);
                // If either the fault set for its duration or the prefault set for its time fails
                // validation, the row is reset and skipped without firing the driver, and the loop
                // goes on to the next row.
                if (exceedsMaxCurrent)
                {
                    // Not allowed
                    App.LineDiffController.LineDiff_SetStatusText(Resources.Status_ErrorTestValuesExceedMaxCurrent);
                    tableRow.Init();
                    continue;
                }

                // Initiate the test execution, specifying the timing test currents, and the specific row to update with return data.
                var testExec = new DriverTestExecution(Driver);
                // Passing the row as CallbackData lets the UI callback write the live elapsed
                // fault time into that specific row.
                var testResult = testExec.DoShot(new DriverShotTestExecutionParams()
                {
                    PrefaultCurrents = preTestPrefaultCurrents,
                    PreTestPrefaultMs = SettingsModel.PrefaultTimeMs,
                    FaultMs = (int)faultDurationMS,
                    FaultCurrents = faultCurrents,
                    PostFaultCurrents = postCurrents,
                    OnUIUpdateCallback = TestExecUIUpdateCallback, CallbackData = tableRow,
                    IsPhaseResetEnabled = TestSettingsModel.IsPhaseResetEnabled,
                    IsIRIGEnabledForTest = true
                });

                // An abort clears the row, marks it untested and stops all remaining rows.
                // Skipping AllOff here leaves output handling to the abort path.
                if (Driver.IsAborted)
                {
                    tableRow.MeasuredTripTimeS = 0;
                    tableRow.TripStatus = TripStatusTypes.NotDefinedOrTested;
                    break;
                }

                if (testResult.IsContactClosed)
                {
                    // TripTimeMs from the shot result is converted to seconds.
                    tableRow.MeasuredTripTimeS = (testResult.TripTimeMs) / 1000d;
                    tableRow.TripStatus = TripStatusTypes.Trip;
                }
                else if (Driver.IsSimulateContact)
                {
                    // A simulated contact counts as a trip but keeps the measured time last
                    // written by the Fault-state callback; the flag is cleared for the next row.
                    Driver.IsSimulateContact = false;
                    tableRow.TripStatus = TripStatusTypes.Trip;
                }
                else
                {
                    // Without a trip, the result's TripTimeMs is still recorded as the measured
                    // time.
                    tableRow.MeasuredTripTimeS = (testResult.TripTimeMs) / 1000d;
                    tableRow.TripStatus = TripStatusTypes.NoTrip;
                }
                if (!Driver.IsAborted)
                {
                    // Outputs are switched off after each completed row, before the next row is
                    // set up.
                    Driver.AllOff();
                }
            }

            // The overall result passed to the driver covers all enabled rows, not only those run
            // in this call.
            Driver.LineDiff_EndTest(TestSettingsModel.IsLocal ? Views.Timing_Local.ToString() : Views.Timing_Remote.ToString(), GetOverallPassFailType(), TestName);
        }

        private void TestExecUIUpdateCallback(DriverShotTestExecutionCallbackInfo e)
        {
            switch (e.State)
            {
                // The IRIG countdown divides the remaining milliseconds by 1000 to display
                // seconds.
                case DriverTestExecutionState.IRIG: AbortButtonText = String.Format(Resources.Abort_IRIGCountDown_SecondsRemaining_Fmt, e.TimeRemainingOrElapsedMs / 1000); break;
                // Prefault remaining time is displayed in milliseconds.
                case DriverTestExecutionState.Prefault: AbortButtonText = String.Format(Resources.Abort_PrefaultCountdown_MsRemaining_Fmt, e.TimeRemainingOrElapsedMs); break;
                case DriverTestExecutionState.Fault:
                    AbortButtonText = Resources.ABORT_Banner_Text;
                    // During the fault the value is elapsed time, written to the row in seconds,
                    // so the table shows a running trip time.
                    if (e.CallbackData is TimingPerFaultTypeResultsModel tftrm)
                    {
                        tftrm.MeasuredTripTimeS = e.TimeRemainingOrElapsedMs / 1000d;
                    }
                    break;
                case DriverTestExecutionState.Done:
                    AbortButtonText = Resources.ABORT_Banner_Text;
                    break;
            }
        }
        #endregion
        #region Common model implementation
        /// <summary>
        /// Returns false and raises nothing when the value is unchanged. Otherwise it stores the
        /// value, runs onChanged, and then raises PropertyChanged, using the caller's name by
        /// default.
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
        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// Raises with the caller's member name unless a name is given, as the constructor does for
        /// TestName and the rebuild does for FaultTypeResults.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string? propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
