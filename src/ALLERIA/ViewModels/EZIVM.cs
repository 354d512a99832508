/*
 * Runs the relay test screen for pickup, timing, instantaneous (Inst) and TSI tests. All settings
 * and results live on the shared ALLERIAController objects, and the properties here only read
 * through to them. Commands pick the runner for the current ViewType. Each runner starts a driver
 * test, loops over fault-type rows inside Task.Run, hands model updates to App.DispatchInvoke, and
 * ends the test with the view's overall pass/fail. Property-change handlers keep timing rows' test
 * current, expected time, tolerance window and grading in step with the curve and settings.
 */
using MeggerSpace;
using RtmsApp.Common;
using RtmsApp.Controls;
using RtmsApp.Driver;
using RtmsApp.ALLERIA.Models;
using RtmsApp.ALLERIA.Models.Inst;
using RtmsApp.ALLERIA.Models.Pickup;
using RtmsApp.ALLERIA.Models.Timing;
using RtmsApp.ALLERIA.Models.TSI;
using RtmsApp.ALLERIA.RTMSReport;
using RtmsApp.ALLERIA.Tools;
using RtmsApp.ALLERIA.Types;
using RtmsApp.LineDiff.Common;
using RtmsApp.Settings;
using RtmsApp.Tools;
using RtmsApp.ValidationRules;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace RtmsApp.ALLERIA.ViewModels
{
    /// <summary>
    /// Holds no test data of its own apart from the arrow, status text, view choice and abort text.
    /// Everything else is read from ALLERIAController when it is used, so several instances see and
    /// change the same settings and results.
    /// </summary>
    public class EZIVM : ObservableObject, IAddToScriptHandler
    {
        #region Properties
        /// <summary>
        /// Each command is created once in the constructor. The String parameter that most of the
        /// handlers receive is never read by them.
        /// </summary>
        public ICommand OpenDriverLogCommand { get; private set; }
        public ICommand OpenAppLogCommand { get; private set; }
        public ICommand CheckButtonCommand { get; private set; }
        public ICommand SetViewCommand { get; private set; }
        public ICommand PlayTestCommand { get; private set; }
        public ICommand PlayRowTestCommand { get; private set; }
        public ICommand AbortTestCommand { get; private set; }
        public ICommand SimulateTestCommand { get; private set; }
        public ICommand PickCurrentUnitsCommand { get; private set; }
        public ICommand PickTimeUnitsCommand { get; private set; }
        public ICommand SelectCurveCommand { get; private set; }
        public ICommand SelectNameplateFormatCommand { get; private set; }
        public ICommand SelectEMTSICommand { get; private set; }
        public ICommand SelectTestingPhasesCommand { get; private set; }
        public ICommand SetPickupPctToleranceCommand { get; private set; }
        public ICommand SetTimingPctToleranceCommand { get; private set; }
        public ICommand SetTimingMsToleranceCommand { get; private set; }
        public ICommand AddTimingTestPointCommand { get; private set; }
        public ICommand SelectEditTimingRowCommand { get; private set; }
        public ICommand SetInstPctToleranceCommand { get; private set; }
        public ICommand BinButtonCommand { get; private set; }
        public ICommand ReportButtonCommand { get; private set; }
        public ICommand SelectRelayTypeCommand { get; private set; }

        /// <summary>
        /// Gives the seal-in pickup in amps for the chosen EMTSIType: 0 for NoTSI, 2.0 for TSI_2A
        /// and 0.2 for TSI_Point2A. The switch has no default, so any other type falls through to
        /// NaN, as does a null settings object. TSI_PlayRowsAsync uses this value as its seal-in
        /// level.
        /// </summary>
        public float TSIPickup
        {
            get
            {
                if (ALLERIASettings != null)
                {
                    switch (ALLERIASettings.EMTSIType)
                    {
                        case EMTSITypes.NoTSI: return 0.0F;
                        case EMTSITypes.TSI_2A: return 2.0F;
                        case EMTSITypes.TSI_Point2A: return 0.2F;
                    }
                }
                return float.NaN;
            }
        }
        /// <summary>
        /// Any non-null settings object gives 0, and a null one gives NaN. TSI_PlayRowsAsync stores
        /// this value as the row's expected dropout current.
        /// </summary>
        public float TSIDropout
        {
            get
            {
                if (ALLERIASettings != null)
                {
                    return 0;//Always 0
                }
                return float.NaN;
            }
        }

        /// <summary>
        /// Each of these getters reads the controller at call time and does not cache anything. The
        /// event handlers attached in the constructor, however, stay on the instances that existed
        /// when the view model was built.
        /// </summary>
        public Settings.RTMSCfgModel RTMSCfg { get { return App.RTMSCfg; } }
        public IDriver Driver { get { return App.Driver; } }
        public EZINPDataModel NPData { get { return ALLERIAController.NPData; } }
        public ALLERIASettingsModel ALLERIASettings { get { return ALLERIAController.NPData.ALLERIASettings; } }
        public ALLERIAPickupSettingsModel PkpSettings { get { return ALLERIAController.NPData.PickupSettings; } }
        public ALLERIAPickupResultsModel PkpResults { get { return ALLERIAController.ResultData.PickupResults; } }
        public ALLERIATimingSettingsModel TimSettings { get { return ALLERIAController.NPData.TimingSettings; } }
        public ALLERIATimingResultsModel TimResults { get { return ALLERIAController.ResultData.TimingResults; } }
        public ALLERIAInstSettingsModel InstSettings { get { return ALLERIAController.NPData.InstSettings; } }
        public ALLERIAInstResultsModel InstResults { get { return ALLERIAController.ResultData.InstResults; } }
        public EZITSISettingsModel TSISettings { get { return ALLERIAController.NPData.TSISettings; } }
        public EZITSIResultsModel TSIResults { get { return ALLERIAController.ResultData.TSIResults; } }
        public ALLERIACurvePointDataModel CurvePointData { get { return ALLERIAController.CurvePointData; } }
        public ObservableCollection<Point> CurvePoints { get { return ALLERIAController.CurvePointData.CurvePoints; } }

        /// <summary>
        /// Built once, when the type is first used, from the controller's NPData and ResultData at
        /// that moment. It is shared by every instance and serves AddToScript and SetSetting.
        /// </summary>
        public static EZIRTMSTestScriptHandler RTMSScriptHandler { get; protected set; } = new EZIRTMSTestScriptHandler(ALLERIAController.NPData, ALLERIAController.ResultData);

        private ALLERIAViews _ViewType;
        /// <summary>
        /// OnChangedViewType is handed to SetProperty, so a view switch also updates ViewBin and
        /// the bin button's visibility.
        /// </summary>
        public ALLERIAViews ViewType { get { return _ViewType; } set { if (SetProperty(ref _ViewType, value, nameof(ViewType), OnChangedViewType)) { } } }

        private String _abortButtonText = Properties.Resources.ABORT_Banner_Text;
        /// <summary>
        /// The setter routes SetProperty through App.DispatchInvoke because the test loops assign
        /// this text from inside Task.Run, both directly and through the driver callbacks.
        /// </summary>
        public String AbortButtonText { 
            get { return _abortButtonText; } 
            set { 
                App.DispatchInvoke<bool>(() => { 
                    return SetProperty(ref _abortButtonText, value, nameof(AbortButtonText)); }); 
            } 
        }

        /// <summary>
        /// SetStatusText writes here. The runners use it to report fault vectors that could not be
        /// built or currents over the limit.
        /// </summary>
        public LineDiff.Common.StatusTextWithTimer StatusText { get; } = new LineDiff.Common.StatusTextWithTimer();

        /// <summary>
        /// Arrow drawn on the timing chart during a shot. It goes from (Multiple, 0) to (Multiple,
        /// elapsed seconds) and is set back to zeros with no TestPoint when the shot or the whole
        /// run ends.
        /// </summary>
        private ALLERIAArrow _TimArrow = new ALLERIAArrow();  
        public ALLERIAArrow TimArrow { get { return _TimArrow; } set { if (SetProperty(ref _TimArrow, value, nameof(TimArrow))) { } } }

        /// <summary>
        /// Binary-input settings of the test view currently shown. Selecting the Settings view
        /// leaves the last value in place and only hides the button.
        /// </summary>
        private BinaryInputSettingsModel _ViewBin;
        public BinaryInputSettingsModel ViewBin { get { return _ViewBin; } set { if (SetProperty(ref _ViewBin, value, nameof(ViewBin))) { } } }
        private Visibility _BinButtonVisibility = Visibility.Collapsed;
        public Visibility BinButtonVisibility { get { return _BinButtonVisibility; } set { if (SetProperty(ref _BinButtonVisibility, value, nameof(BinButtonVisibility))) { } } }
        #endregion Properties

        /// <summary>
        /// True for both electromechanical relay types, EM and EMWithInst. This flag picks the
        /// pickup method, single-phase fault vectors, the TSI gating and the longer debounce.
        /// </summary>
        public bool IsEMRelay
        {
            get
            {
                return ALLERIASettings.RelayType == EZIEMRelayTypes.EM || ALLERIASettings.RelayType == EZIEMRelayTypes.EMWithInst;
            }
        }
        /// <summary>
        /// True only for Numerical and EMWithInst, so a plain EM relay never shows or runs an Inst
        /// test.
        /// </summary>
        public bool CanHaveInst
        {
            get
            {
                return ALLERIASettings.RelayType == EZIEMRelayTypes.Numerical || ALLERIASettings.RelayType == EZIEMRelayTypes.EMWithInst;
            }
        }
        /// <summary>
        /// Needs an Inst setting above zero as well as a capable relay type. For example,
        /// EMWithInst with Inst 0 gives false, which hides the Inst view and makes
        /// Inst_PlayRowsAsync return without driving anything.
        /// </summary>
        public bool HasInst
        {
            get
            {
                return CanHaveInst && ALLERIASettings.Inst > 0;
            }
        }

        /// <summary>
        /// The TSI type choice is offered only for an EM relay with an ANSI nameplate.
        /// HandleSelectEMTSI also refuses IEC.
        /// </summary>
        public Visibility EMTSITypeVisibility
        {
            get
            {
                if (!IsEMRelay || ALLERIASettings.NameplateFormat != NameplateFormats.ANSI)
                    return Visibility.Collapsed;
                else
                    return Visibility.Visible;
            }
        }
        /// <summary>
        /// Shown for EM relays whose EMTSIType is not NoTSI. TSI_PlayRowsAsync, IsViewEnabled and
        /// the RTMS retest all check this value before running TSI.
        /// </summary>
        public Visibility TSIVisibility
        {
            get
            {
                if (!IsEMRelay || ALLERIASettings.EMTSIType == EMTSITypes.NoTSI)
                    return Visibility.Collapsed;
                else
                    return Visibility.Visible;
            }
        }

        /// <summary>
        /// Follows HasInst. A zero Inst setting therefore hides the Inst results while
        /// InstSettingVisibility still lets the user enter a value.
        /// </summary>
        public Visibility InstVisibility { 
            get 
            {
                if (!HasInst)
                    return Visibility.Collapsed;
                else
                    return Visibility.Visible;
            } 
        }
        /// <summary>
        /// Follows CanHaveInst only, so the Inst entry field stays visible while Inst is 0.
        /// </summary>
        public Visibility InstSettingVisibility
        {
            get 
            {
                if (!CanHaveInst)
                    return Visibility.Collapsed;
                else
                    return Visibility.Visible;
            }
        }
        /// <summary>
        /// Phase compensation can be set only for Numerical relays.
        /// </summary>
        public Visibility PhaseCompVisibility
        {
            get
            {
                if(ALLERIASettings.RelayType != EZIEMRelayTypes.Numerical)
                    return Visibility.Collapsed;
                else
                    return Visibility.Visible;
            }
        }
        /// <summary>
        /// A stored UsePhaseComp flag counts only while the relay is Numerical, so switching to an
        /// EM type turns off the halved currents in CalcFaultVectors without clearing the setting.
        /// </summary>
        public bool UsePhaseComp { get 
            {
                return ALLERIASettings.UsePhaseComp && PhaseCompVisibility == Visibility.Visible;
            } }
         
        /// <summary>
        /// True when the curve name contains "Definite" (ordinal, case-sensitive) or the curve data
        /// reports a definite-time curve. Inst_PlayRowsAsync then takes the fault duration base
        /// from TimeDial instead of interpolating.
        /// </summary>
        public bool IsDefiniteCurve { get { return ALLERIASettings.CurveName.Contains("Definite") || CurvePointData.IsDefiniteTimeCurve(); } }

        /// <summary>
        /// Seconds to wait between consecutive fault-type rows in the pickup, timing and Inst
        /// loops. A value of 0 or less means no wait.
        /// </summary>
        public float ResetSeconds { get { return ALLERIASettings.ResetSeconds; } }

        /// <summary>
        /// Creates the commands, subscribes to setting and collection changes, and builds the curve
        /// points last. That way CurvePoints already matches the settings before any timing row is
        /// added and computed against it.
        /// </summary>
        public EZIVM()
        {
            OpenDriverLogCommand = new RelayCommand<string>(HandleOpenDriverLog);
            OpenAppLogCommand = new RelayCommand<string>(HandleOpenAppLog);
            CheckButtonCommand = new RelayCommand<string>(HandleCheckButton);
            SetViewCommand = new RelayCommand<ALLERIAViews>(HandleSetView);
            // The play commands are async. The UI thread stays free while a runner awaits its
            // Task.Run block, and Abort and Simulate can still be pressed during a test.
            PlayTestCommand = new RelayCommandAsync<string>(HandlePlayTestAsync);
            PlayRowTestCommand = new RelayCommandAsync<object>(HandlePlayRowTestAsync);
            AbortTestCommand = new RelayCommand<String>(HandleAbortTest);
            SimulateTestCommand = new RelayCommand<String>(HandleSimulateTest);
            PickCurrentUnitsCommand = new RelayCommand<String>(HandlePickCurrentUnits);
            PickTimeUnitsCommand = new RelayCommand<String>(HandlePickTimeUnits);
            SelectCurveCommand = new RelayCommand<String>(HandleSelectCurve);
            SelectNameplateFormatCommand = new RelayCommand<String>(HandleSelectNameplateFormat);
            SelectEMTSICommand = new RelayCommand<String>(HandleSelectEMTSI);
            SelectTestingPhasesCommand = new RelayCommand<String>(HandleSelectTestingPhases);
            SetPickupPctToleranceCommand = new RelayCommand<String>(HandleSetPickupPctTolerance);
            SetTimingPctToleranceCommand = new RelayCommand<String>(HandleSetTimingPctTolerance);
            SetTimingMsToleranceCommand = new RelayCommand<String>(HandleSetTimingMsTolerance);
            AddTimingTestPointCommand = new RelayCommand<Point>(HandleAddTimingTestPoint);
            SelectEditTimingRowCommand = new RelayCommand<ALLERIATimingSettingsRowModel>(HandleSelectEditTimingRow);
            SetInstPctToleranceCommand = new RelayCommand<String>(HandleSetInstPctTolerance);
            BinButtonCommand = new RelayCommand<String>(HandleBinButton);
            ReportButtonCommand = new RelayCommand<String>(HandleReportButton);
            SelectRelayTypeCommand = new RelayCommand<String>(HandleSelectRelayType);


            // These subscriptions are made once on the model instances read here and are never
            // removed.
            ALLERIASettings.PropertyChanged += ALLERIASettings_PropertyChanged;
            ALLERIASettings.EnabledFaultTypes.PropertyChanged += EnabledFaultTypes_PropertyChanged;
            TimSettings.PropertyChanged += TimSettings_PropertyChanged;
            TimSettings.Rows.CollectionChanged += TimSettingsRows_CollectionChanged;
            TimResults.Rows.CollectionChanged += TimResultsRows_CollectionChanged;

            // Timing expected times interpolate from CurvePoints, so the points must exist before
            // the first row is evaluated.
            UpdateCurvePoints();
        }

        /// <summary>
        /// Turns each settings change into the recomputations that depend on it. Curve, time dial
        /// and relay type rebuild the curve points and then every timing row. Pickup and the Inst
        /// values rebuild the points with the Inst data and then every row. The other cases only
        /// raise change notifications, because the dependent properties here are computed getters
        /// with no backing fields.
        /// </summary>
        private void ALLERIASettings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (sender is ALLERIASettingsModel)
            {
                switch (e.PropertyName)
                {
                    // The curve has to be rebuilt before UpdateAllTimFromCurve, which reads
                    // CurvePoints for both the trip region and the interpolated time.
                    // IsDefiniteCurve is re-announced because it depends on the new name.
                    case nameof(ALLERIASettingsModel.CurveName):
                        UpdateCurvePoints();
                        UpdateAllTimFromCurve();
                        OnPropertyChanged(nameof(IsDefiniteCurve));
                        break;

                    // A new Pickup keeps each row's Multiple and changes its TestCurrentA. For
                    // example, Multiple 2 gives 10 A at Pickup 5 and 12 A at Pickup 6.
                    case nameof(ALLERIASettingsModel.Pickup):
                        UpdateCurvePointsWithInst();
                        UpdateAllTimFromCurve();
                        break;                        

                    case nameof(ALLERIASettingsModel.TimeDial):
                        UpdateCurvePoints();
                        UpdateAllTimFromCurve();
                        break;

                    // Inst decides HasInst and InstVisibility, so both are announced before the
                    // curve and timing rows are refreshed.
                    case nameof(ALLERIASettingsModel.Inst):
                        OnPropertyChanged(nameof(InstVisibility));
                        OnPropertyChanged(nameof(HasInst));
                        UpdateCurvePointsWithInst();
                        UpdateAllTimFromCurve();
                        break;

                    case nameof(ALLERIASettingsModel.InstDelaySeconds):
                        UpdateCurvePointsWithInst();
                        UpdateAllTimFromCurve();
                        break;

                    // The relay type feeds most of the computed properties here, so all of them
                    // are re-announced. The curve points are then rebuilt for the new type and
                    // every timing row is re-evaluated.
                    case nameof(ALLERIASettingsModel.RelayType):
                        OnPropertyChanged(nameof(TSIPickup));
                        OnPropertyChanged(nameof(TSIDropout));
                        OnPropertyChanged(nameof(EMTSITypeVisibility));
                        OnPropertyChanged(nameof(TSIVisibility));
                        OnPropertyChanged(nameof(InstVisibility));
                        OnPropertyChanged(nameof(IsEMRelay));
                        OnPropertyChanged(nameof(HasInst));
                        OnPropertyChanged(nameof(ResetSeconds));
                        OnPropertyChanged(nameof(CanHaveInst));
                        OnPropertyChanged(nameof(InstSettingVisibility));
                        OnPropertyChanged(nameof(PhaseCompVisibility));
                        OnPropertyChanged(nameof(UsePhaseComp));
                        UpdateCurvePoints();
                        UpdateAllTimFromCurve();
                        break;
                    // Only the gated UsePhaseComp property changes here. Nothing is recomputed
                    // until the next fault vectors are built.
                    case nameof(ALLERIASettingsModel.UsePhaseComp):
                        OnPropertyChanged(nameof(UsePhaseComp));
                        break;

                    // Changing the TSI type changes TSIPickup and the TSI view's visibility but no
                    // timing data.
                    case nameof(ALLERIASettingsModel.EMTSIType):
                        OnPropertyChanged(nameof(TSIPickup));
                        OnPropertyChanged(nameof(TSIDropout));
                        OnPropertyChanged(nameof(TSIVisibility));
                        OnPropertyChanged(nameof(ResetSeconds));
                        break;

                    // Only the TSI type selector depends on the nameplate format.
                    case nameof(ALLERIASettingsModel.NameplateFormat):
                        OnPropertyChanged(nameof(EMTSITypeVisibility));
                        break;
                }
            }
        }

        /// <summary>
        /// Overall timing pass/fail only counts enabled fault types, so enabling or disabling one
        /// regrades every result row.
        /// </summary>
        private void EnabledFaultTypes_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            UpdateAllTimOverallPassFail();
        }

        /// <summary>
        /// Either tolerance change rebuilds every row's Min/Max window. UpdateTimMinMax does this
        /// only while a curve exists, so rows entered as user points keep their own window.
        /// </summary>
        private void TimSettings_PropertyChanged (object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (sender is ALLERIATimingSettingsModel)
            {
                switch (e.PropertyName)
                {
                    case nameof(ALLERIATimingSettingsModel.TolerancePct):
                        UpdateAllTimMinMax();
                        break;
                    case nameof(ALLERIATimingSettingsModel.ToleranceMs):
                        UpdateAllTimMinMax();
                        break;
                }
            }
        }

        /// <summary>
        /// Keeps row-level handlers on exactly the setting rows in the collection. Removed rows are
        /// unhooked, and added rows are hooked and then given their test current, expected trip and
        /// window from the curve.
        /// </summary>
        private void TimSettingsRows_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if(e.OldItems != null)
            {
                foreach (var oldRowObj in e.OldItems)
                {
                    var oldRow = oldRowObj as ALLERIATimingSettingsRowModel;
                    if (oldRow != null)
                    {
                        oldRow.PropertyChanged -= TimSettingRow_PropertyChanged;
                    }
                }
            }
            if (e.NewItems != null)
            {
                foreach (var newRowObj in e.NewItems)
                {
                    ALLERIATimingSettingsRowModel newRow = newRowObj as ALLERIATimingSettingsRowModel;
                    if(newRow != null)
                    {
                        newRow.PropertyChanged += TimSettingRow_PropertyChanged;
                        // HandleAddTimingTestPoint adds the setting row before its result row. At
                        // this point GetTimResultRowForSetting therefore finds nothing, and
                        // grading waits for TimResultsRows_CollectionChanged.
                        UpdateTimFromCurve(newRow);
                    }
                }
            }
        }
        /// <summary>
        /// Reacts to edits in a timing setting row. It keeps Multiple and TestCurrentA consistent,
        /// re-derives the expected trip from the curve, and regrades the row whenever an input of
        /// the grading changes.
        /// </summary>
        private void TimSettingRow_PropertyChanged (object sender,System.ComponentModel.PropertyChangedEventArgs e)
        {
            var SettingRow = sender as ALLERIATimingSettingsRowModel;
            if (SettingRow != null)
            {
                switch (e.PropertyName)
                {
                    case nameof(ALLERIATimingSettingsRowModel.Multiple):
                        UpdateTimFromCurve(SettingRow);
                        break;
                    // The current entered by the user sets the multiple. For example, 12.5 A at
                    // Pickup 5 gives Multiple 2.5. A Pickup of 0 gives an infinite or NaN Multiple
                    // in float arithmetic. The explicit UpdateTimFromCurve call then recomputes
                    // the expected values from that multiple.
                    case nameof(ALLERIATimingSettingsRowModel.TestCurrentA):
                        SettingRow.Multiple = SettingRow.TestCurrentA / ALLERIASettings.Pickup;
                        UpdateTimFromCurve(SettingRow);
                        break;

                    case nameof(ALLERIATimingSettingsRowModel.ExpectedTimeS):
                        UpdateTimFTResults(SettingRow);
                        break;

                    case nameof(ALLERIATimingSettingsRowModel.MinTimeS):
                    case nameof(ALLERIATimingSettingsRowModel.MaxTimeS):
                        // With no curve the row's expected time is the middle of the user's
                        // window. For example, Min 1.0 s and Max 1.4 s give 1.2 s, and setting it
                        // raises ExpectedTimeS, which regrades the row. With a curve the window is
                        // derived from the expected time, so only grading is redone.
                        if (CurvePoints.Count == 0)
                        {
                            //Only do this for user points; CurvePoints will add/sub the tolerances for MinTimeS and MaxTimeS.
                            SettingRow.ExpectedTimeS = SettingRow.MinTimeS + (SettingRow.MaxTimeS - SettingRow.MinTimeS) / 2.0F;
                        }
                        else
                        {
                            // Regrades against the changed limit without touching the expected
                            // time, so no loop with UpdateTimMinMax starts.
                            UpdateTimFTResults(SettingRow);
                        }
                        break;

                    case nameof(ALLERIATimingSettingsRowModel.ExpectedTripStatus):
                        UpdateTimFTResults(SettingRow);
                        break;
                }
            }
        }

        /// <summary>
        /// Mirrors the setting-row hookup for result rows. Each added row and each of its
        /// per-fault-type results gets a handler, and the row is graded at once against the setting
        /// row whose Guid it carries.
        /// </summary>
        private void TimResultsRows_CollectionChanged (object sender,NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (var oldRowObj in e.OldItems)
                {
                    var oldRow = oldRowObj as ALLERIATimingResultsRowModel;
                    if (oldRow != null)
                    {
                        oldRow.PropertyChanged -= TimResRow_PropertyChanged;
                        oldRow.ForeachFtResult((x, ft) =>
                        {
                            x.PropertyChanged -= TimResFt_PropertyChanged;
                        });
                    }
                }
            }
            if (e.NewItems != null)
            {
                foreach (var newRowObj in e.NewItems)
                {
                    ALLERIATimingResultsRowModel newRow = newRowObj as ALLERIATimingResultsRowModel;
                    if (newRow != null)
                    {
                        newRow.PropertyChanged += TimResRow_PropertyChanged;
                        newRow.ForeachFtResult((x, ft) =>
                        {
                            x.PropertyChanged += TimResFt_PropertyChanged;
                        });
                        var SettingRow = GetTimSettingRowForResult(newRow);
                        if (SettingRow != null)
                            UpdateTimFTResults(SettingRow);
                    }
                }
            }
        }

        private void TimResRow_PropertyChanged (object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {

        }

        /// <summary>
        /// Listens on the per-fault-type timing results. A new TripStatus regrades that result
        /// against its setting row. A new PassFail recomputes the overall grade of every row that
        /// contains it. Regrading sets PassFail, so a TripStatus change flows on into the overall
        /// grade through this same handler.
        /// </summary>
        private void TimResFt_PropertyChanged (object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            var ftRes = sender as ALLERIATimingResultsRowFaultTypeModel;

            if(ftRes != null)
            {
                switch (e.PropertyName)
                {
                    case nameof(ALLERIATimingResultsRowFaultTypeModel.TripStatus):
                        // Finds the owning result rows by reference identity, because the result
                        // object carries no link back to its row.
                        foreach (var resRow in TimResults.Rows.Where(x => x.GetFtResults().Find(y => y == ftRes) != null))
                        {
                            var settingRow = GetTimSettingRowForResult(resRow);
                            if (settingRow != null)
                            {
                                UpdateTimFTResult(settingRow, ftRes);
                            }
                        }
                        break;

                    case nameof(ALLERIATimingResultsRowFaultTypeModel.PassFail):
                        foreach (var resRow in TimResults.Rows.Where(x => x.GetFtResults().Find(y => y == ftRes) != null))
                        {
                            UpdateTimOverallPassFail(resRow);
                        }
                        break;

                }
            }

        }
  

        /// <summary>
        /// Chooses the binary-input settings shown for the selected test view. Settings hides the
        /// button and keeps the previous ViewBin.
        /// </summary>
        private void OnChangedViewType()
        {
            switch(ViewType)
            {
                case ALLERIAViews.Settings:
                    BinButtonVisibility = Visibility.Collapsed;
                    break;
                case ALLERIAViews.Pickup:
                    ViewBin = PkpSettings.BinaryInput;
                    BinButtonVisibility = Visibility.Visible;
                    break;
                case ALLERIAViews.Timing:
                    ViewBin = TimSettings.BinaryInput;
                    BinButtonVisibility = Visibility.Visible;
                    break;
                case ALLERIAViews.Inst:
                    ViewBin = InstSettings.BinaryInput;
                    BinButtonVisibility = Visibility.Visible;
                    break;
                case ALLERIAViews.TSI:
                    ViewBin = TSISettings.BinaryInput;
                    BinButtonVisibility = Visibility.Visible;
                    break;
            }
        }
        /// <summary>
        /// Sets the text on StatusText, which is a LineDiff.Common.StatusTextWithTimer.
        /// </summary>
        public void SetStatusText(string Text)
        {
            StatusText.StatusText = Text;
        }

        private void HandleOpenDriverLog(String b)
        {
            App.Driver.OpenDriverLog();
        }
        private void HandleOpenAppLog(String b)
        {
            App.Driver.OpenAppLog();
        }
        /// <summary>
        /// Returns control to the RTMS home screen through the driver and then hides this window.
        /// </summary>
        private void HandleCheckButton(String b)
        {
            Driver.OnRTMSHome();
            ALLERIAController.HideWindow();
        }
        private void HandleSetView(ALLERIAViews view)
        {
            ViewType = view;
        }

        /// <summary>
        /// Runs the full test for the current view. The Settings view has no test, so nothing
        /// happens there.
        /// </summary>
        private async Task HandlePlayTestAsync(String b)
        {
            switch (ViewType)
            {
                case ALLERIAViews.Pickup:
                    await Pickup_PlayAsync();
                    break;
                case ALLERIAViews.Timing:
                    await Timing_PlayAsync();
                    break;
                case ALLERIAViews.Inst:
                    await Inst_PlayAsync();
                    break;
                case ALLERIAViews.TSI:
                    await TSI_PlayAsync();
                    break;
                case ALLERIAViews.Settings:
                    break;
            }
        }
        /// <summary>
        /// Runs one row of the current view. TSI has no single-row run and falls through like
        /// Settings.
        /// </summary>
        private async Task HandlePlayRowTestAsync(Object RowObj)
        {
            switch (ViewType)
            {
                case ALLERIAViews.Pickup:
                    await Pickup_PlayRowAsync(RowObj);
                    break;
                case ALLERIAViews.Timing:
                    await Timing_PlayRowAsync(RowObj);
                    break;
                case ALLERIAViews.Inst:
                    await Inst_PlayRowAsync(RowObj);
                    break;
                case ALLERIAViews.Settings:
                    break;
                case ALLERIAViews.TSI:
                    break;
            }
        }
        /// <summary>
        /// Used by HandleRetestFromRTMS after it has set ViewType, so the view decides which retest
        /// runs.
        /// </summary>
        private async Task HandleRetestAll(String b)
        {
            switch (ViewType)
            {
                case ALLERIAViews.Pickup:
                    await Pickup_RetestAllAsync();
                    break;
                case ALLERIAViews.Timing:
                    await Timing_RetestAllAsync();
                    break;
                case ALLERIAViews.Inst:
                    await Inst_RetestAllAsync();
                    break;
                case ALLERIAViews.TSI:
                    await TSI_RetestAllAsync();
                    break;
                case ALLERIAViews.Settings:
                    break;
            }
        }
        /// <summary>
        /// Same dispatch as HandleRetestAll, but each view reruns only rows not already passed.
        /// </summary>
        private async Task HandleRetestRemaining(String b)
        {
            switch (ViewType)
            {
                case ALLERIAViews.Pickup:
                    await Pickup_RetestRemainingAsync();
                    break;
                case ALLERIAViews.Timing:
                    await Timing_RetestRemainingAsync();
                    break;
                case ALLERIAViews.Inst:
                    await Inst_RetestRemainingAsync();
                    break;
                case ALLERIAViews.TSI:
                    await TSI_RetestRemainingAsync();
                    break;
                case ALLERIAViews.Settings:
                    break;
            }
        }

        /// <summary>
        /// Builds the list from every enabled fault type in InstResults order. When none is enabled
        /// it creates a MessageWindow with the NoPhasesEnabled text instead.
        /// </summary>
        private async Task Inst_PlayAsync ()
        {
            if (ALLERIASettings.EnabledFaultTypes.NumFaultTypesEnabled == 0)
            {
                new MessageWindow(Properties.Resources.NoPhasesEnabled, false, true);
            }
            else
            {
                List<ALLERIAInstResultsPerFaultTypeModel> FTRowsToRun = new List<ALLERIAInstResultsPerFaultTypeModel>();
                foreach (var ftRow in InstResults.FaultTypeResults)
                {
                    if (ALLERIASettings.EnabledFaultTypes.IsFaultTypeEnabled(ftRow.FaultType))
                    {
                        FTRowsToRun.Add(ftRow);
                    }
                }
                await Inst_PlayRowsAsync(FTRowsToRun);
            }
        }
        /// <summary>
        /// A row argument that is not an Inst result row is ignored. The enabled-count check still
        /// applies, even though only the given row is run.
        /// </summary>
        private async Task Inst_PlayRowAsync (Object RowObj)
        {
            var ftRow = RowObj as ALLERIAInstResultsPerFaultTypeModel;
            if (ftRow == null)
                return;
            if (ALLERIASettings.EnabledFaultTypes.NumFaultTypesEnabled == 0)
            {
                new MessageWindow(Properties.Resources.NoPhasesEnabled, false, true);
            }
            else
            {
                List<ALLERIAInstResultsPerFaultTypeModel> FTRowsToRun = new List<ALLERIAInstResultsPerFaultTypeModel>();
                FTRowsToRun.Add(ftRow);
                await Inst_PlayRowsAsync(FTRowsToRun);
            }
        }

        /// <summary>
        /// Mutable ramp state shared by the DoRamp callbacks for one Inst row. Operate holds the
        /// current being applied, and its last value becomes the result when DoRamp returns this
        /// object as TripValue.
        /// </summary>
        class ALLERIAInstCallbackInfo
        {
            public ALLERIAInstResultsPerFaultTypeModel Res;
            public float Operate;
            public float RampStart;
            public float RampIncrement;
            public float RampStop;
        }
        /// <summary>
        /// Same selection as Inst_PlayAsync but without the empty check. HandleRetestFromRTMS has
        /// already refused to run with no fault types enabled.
        /// </summary>
        private async Task Inst_RetestAllAsync()
        {
            List<ALLERIAInstResultsPerFaultTypeModel> FTRowsToRun = new List<ALLERIAInstResultsPerFaultTypeModel>();
            foreach (var ftRow in InstResults.FaultTypeResults)
            {
                if (ALLERIASettings.EnabledFaultTypes.IsFaultTypeEnabled(ftRow.FaultType))
                {
                    FTRowsToRun.Add(ftRow);
                }
            }
            await Inst_PlayRowsAsync(FTRowsToRun);
        }
        /// <summary>
        /// Rows already at Pass are skipped. Fail, Incomplete and Empty rows are rerun.
        /// </summary>
        private async Task Inst_RetestRemainingAsync()
        {
            List<ALLERIAInstResultsPerFaultTypeModel> FTRowsToRun = new List<ALLERIAInstResultsPerFaultTypeModel>();
            foreach (var ftRow in InstResults.FaultTypeResults)
            {
                if (ALLERIASettings.EnabledFaultTypes.IsFaultTypeEnabled(ftRow.FaultType) &&
                    ftRow.PassFail != PassFailTypes.Pass)
                {
                    FTRowsToRun.Add(ftRow);
                }
            }
            await Inst_PlayRowsAsync(FTRowsToRun);
        }

        /// <summary>
        /// Runs the Inst rows in order on a worker thread. For each row it waits the reset time
        /// after the first, sets up the row, derives the fault duration from the curve just below
        /// the Inst setting, and ramps current across a window around the Inst value. It validates
        /// the currents, asks for lead changes when needed, and records the level and trip state.
        /// Declining a lead prompt or aborting ends the loop. The test is always closed with
        /// EndTest.
        /// </summary>
        private async Task Inst_PlayRowsAsync (List<ALLERIAInstResultsPerFaultTypeModel> FTRowsToRun)
        {
            // Without an Inst setting nothing is started, not even the driver test.
            if (!HasInst)
                return;

            Driver.ALLERIA_StartTest(ALLERIAViews.Inst.ToString(), 0);
            Driver.Configure(InstSettings.BinaryInput, 3);

            await Task.Run(() =>
            {
                var faultTypesToLabelConverter = new FaultTypesToLabelConverter();
                var minOrMaxFromPctExpectedConverter = new MinOrMaxFromPctExpectedConverter();

                // With fewer than three current channels CalcFaultVectors drives every fault type
                // on channel A. The user therefore has to move the leads each time the fault-type
                // label changes.
                bool bConnectForNumPhasesSelected = (Driver.GetNumCurrents() < 3);

                bool bFirst = true;
                float fResetSeconds = ResetSeconds;
                // Holds the label of the last fault type for which the user confirmed the leads.
                String strConnectForFtChange = "";

                foreach (var ftRow in FTRowsToRun)
                {
                    if (Driver.IsAborted)
                        break;

                    // Waits the reset time between rows, and never before the first. It updates
                    // the countdown every 250 ms and stops early when the test stops running or is
                    // aborted. For example, ResetSeconds 3 first shows "3" and reaches "0" or
                    // exits when the remaining time drops to zero or below.
                    if (!bFirst && fResetSeconds > 0)
                    {
                        DateTime resetStartTime = DateTime.Now;
                        while (Driver.IsTestRunning && !Driver.IsAborted)
                        {
                            // The remaining time is measured from the wait's own start, so time
                            // spent earlier in the row does not shorten it.
                            double resetDtSeconds = fResetSeconds - (DateTime.Now - resetStartTime).TotalSeconds;
                            if( resetDtSeconds <= 0) { break; }

                            String timeRemainingStr
                                = $"{ resetDtSeconds:F0}";
                            App.DispatchInvoke(() => { 
                                return AbortButtonText = string.Format(Properties.Resources.Abort_ResetCountdown_SecondsRemaining, timeRemainingStr); 
                            });
                            Thread.Sleep(250);
                        }
                    }
                    bFirst = false;

                    // Clears any simulate press left over from the previous row so it cannot count
                    // as a trip for this one.
                    Driver.IsSimulateContact = false;
                    var ftStr = faultTypesToLabelConverter.Convert(new object[] { ftRow.FaultType, App.RTMSCfg.FaultLabelType }, typeof(EnabledFaultTypes), null, System.Globalization.CultureInfo.CurrentCulture).ToString();

                    var testPt = ftRow;
                    // Resets the row and fills its expected Inst value and tolerance window
                    // through App.DispatchInvoke before any current is applied.
                    App.DispatchInvoke(() =>
                    {
                        testPt.Init();
                        testPt.TripStatus = TripStatusTypes.TestInProgress;
                        testPt.InstExpectedA = ALLERIASettings.Inst;
                        testPt.UpdateMinMax(InstSettings.PctTolerance);
                    });


                    float seconds = 0.0F;
                    // Picks the curve time used to size the fault. With no curve, or a
                    // definite-time curve, TimeDial is used as seconds. Otherwise the curve is
                    // read just below the Inst multiple; for example, Inst 50 A and Pickup 5 A
                    // read at 9.999. A NaN from the interpolation falls back to InstDelaySeconds.
                    if (CurvePoints.Count == 0 || IsDefiniteCurve)
                    {
                        seconds = ALLERIASettings.TimeDial;
                    }
                    else
                    {
                        var y = MathExtensions.InterpolateYFromCurve(ALLERIASettings.Inst / ALLERIASettings.Pickup - 0.001, CurvePoints, MathExtensions.InterpolateKnownEqualMode.ReturnMax);

                        if (!Double.IsNaN(y))
                        {
                            seconds = (float)y;
                        }
                        else
                        {
                            seconds = ALLERIASettings.InstDelaySeconds;
                        }
                    }
                    // The curve time just below the instantaneous setting.
                    float curveTimeMs = seconds * 1000;
                    // Worked example of the duration: InstDelay 0.05 s gives 50 ms, and a curve
                    // time of 2 s gives 2000 ms. Then 50 + 0.7 × 1950 = 1415, while the cap is 50
                    // + max(100, 0) = 150, so faultMs is 150. A curve time of 0.1 s gives 50 + 0.7
                    // × 50 = 85 ms, which is under the cap.
                    float instDelayMs = ALLERIASettings.InstDelaySeconds * 1000;

                    float postfaultMs = 000;
                    float maxFaultMs = instDelayMs + Math.Max(100F, postfaultMs);
                    int faultMs = (int)Math.Min(instDelayMs + 0.70F * (curveTimeMs - instDelayMs) + postfaultMs, maxFaultMs);

                    var op = testPt.InstExpectedA;
                    // The ramp ends come from MinOrMaxFromPctExpectedConverter, called with
                    // PctTolerance + 1 and the expected current, with "-1" for the start and "1"
                    // for the stop.
                    var op_minMaxArgs = new object[] { InstSettings.PctTolerance + 1, op };
                    var rampStart = (float)minOrMaxFromPctExpectedConverter.Convert(op_minMaxArgs, typeof(float), "-1", System.Globalization.CultureInfo.CurrentCulture);
                    var rampStop = (float)minOrMaxFromPctExpectedConverter.Convert(op_minMaxArgs, typeof(float), "1", System.Globalization.CultureInfo.CurrentCulture);

                    var cbInfo = new ALLERIAInstCallbackInfo()
                    {
                        Res = ftRow,
                        RampStart = rampStart,
                        RampIncrement = Math.Max(0.0010F, (op / 150.0F)),
                        RampStop = rampStop,
                    };

                    VectorArray faultCurrents;
                    // These vectors at the expected Inst current are used only to check channel
                    // count and the driver's current and time limit. The ramp callback builds its
                    // own vectors at each level.
                    if (!CalcFaultVectors(ftRow.FaultType, op, out faultCurrents))
                    {
                        App.DispatchInvoke(() =>
                        {
                            SetStatusText(String.Format(Properties.Resources.TooFewChannelForFaultTypeFmt, ftStr));
                            testPt.Init();
                        });
                    }
                    else if (!Driver.ValidateCurrentVectors(faultCurrents, faultMs))
                    {
                        App.DispatchInvoke(() =>
                        {
                            SetStatusText(Properties.Resources.Status_ErrorTestValuesExceedMaxCurrent);
                            testPt.Init();
                        });
                    }
                    else
                    {
                        if (bConnectForNumPhasesSelected)
                        {
                            if (ftStr != strConnectForFtChange)
                            {
                                // A declined lead prompt clears this row and leaves the whole
                                // loop, so later rows stay untested.
                                if (!ShowChangeLeadsForFaultTypeMsgBox(ftStr))
                                {
                                    App.DispatchInvoke(() =>
                                    {
                                        testPt.Init();
                                    });
                                    break;
                                }
                                strConnectForFtChange = ftStr;
                            }
                        }

                        // DoRamp drives the level through Inst_RampCalcCallback and reports
                        // countdowns through Inst_TestExecUIUpdateCallback, passing cbInfo to
                        // both.
                        var doRamp = new DriverTestExecution(Driver);
                        var rampTestRes
                            = doRamp.DoRamp(new DriverRampTestExecutionParams()
                            {
                                FaultMs = faultMs,
                                OnUIUpdateCallback = Inst_TestExecUIUpdateCallback,
                                OnRampIncrementCallback = Inst_RampCalcCallback,
                                CallbackData = cbInfo
                            });

                        // An abort marks the row not tested with expected 0 and recomputes
                        // pass/fail before leaving the loop.
                        if (Driver.IsAborted)
                        {
                            ftRow.TripStatus = TripStatusTypes.NotDefinedOrTested;
                            ftRow.InstExpectedA = 0;
                            ftRow.UpdatePassFail();
                            break;
                        }
                        else
                        {
                            // Outputs are switched off before the result is read. A simulated
                            // press and a closed contact both count as Trip, and anything else is
                            // NoTrip. In every case the result current is the last Operate from
                            // the ramp state.
                            Driver.AllOff();
                            if (Driver.IsSimulateContact)
                            {
                                Driver.IsSimulateContact = false;
                                ftRow.TripStatus = TripStatusTypes.Trip;
                                // TripValue is cast back to the ALLERIAInstCallbackInfo passed as
                                // CallbackData, so a different object there would make the cast
                                // throw.
                                ftRow.InstResultA = ((ALLERIAInstCallbackInfo)rampTestRes.TripValue).Operate;
                                ftRow.UpdatePassFail();
                            }
                            else if (rampTestRes.IsContactClosed)
                            {
                                ftRow.TripStatus = TripStatusTypes.Trip;
                                ftRow.InstResultA = ((ALLERIAInstCallbackInfo)rampTestRes.TripValue).Operate;
                                ftRow.UpdatePassFail();

                            }
                            else
                            {
                                ftRow.TripStatus = TripStatusTypes.NoTrip;
                                ftRow.InstResultA = ((ALLERIAInstCallbackInfo)rampTestRes.TripValue).Operate;
                                ftRow.UpdatePassFail();
                            }
                        }
                    }
                }
                // Runs whether the loop finished, broke on a prompt or was aborted, so the driver
                // test is always closed with the current overall grade.
                Driver.ALLERIA_EndTest(ALLERIAViews.Inst.ToString(), GetOverallPassFailForView(ALLERIAViews.Inst));
            });
        }

        /// <summary>
        /// Shows the pre-fault countdowns on the abort button and restores the plain banner once
        /// the fault starts or the shot ends. For IRIG the milliseconds are divided by 1000 to show
        /// seconds.
        /// </summary>
        private void Inst_TestExecUIUpdateCallback(DriverShotTestExecutionCallbackInfo e)
        {
            switch (e.State)
            {
                case DriverTestExecutionState.IRIG:
                    AbortButtonText = String.Format(Properties.Resources.Abort_IRIGCountDown_SecondsRemaining_Fmt, e.TimeRemainingOrElapsedMs / 1000);
                    break;
                case DriverTestExecutionState.Prefault:
                    AbortButtonText = String.Format(Properties.Resources.Abort_PrefaultCountdown_MsRemaining_Fmt, e.TimeRemainingOrElapsedMs);
                    break;
                case DriverTestExecutionState.Fault:
                    AbortButtonText = Properties.Resources.ABORT_Banner_Text;
                    break;
                case DriverTestExecutionState.Done:
                    AbortButtonText = Properties.Resources.ABORT_Banner_Text;
                    break;
            }
        }
        /// <summary>
        /// Steps the Inst ramp. Start applies RampStart. Each Increment stops on a closed contact
        /// or once RampStop is reached, and otherwise moves one step toward RampStop, clamped so
        /// the last step lands on it exactly. Every new level is shown on the row and turned into
        /// fresh fault vectors for the driver.
        /// </summary>
        private void Inst_RampCalcCallback(DriverRampTestIncrementCallbackInfo e)
        {
            var rampInfo = e.CallbackData as EZIVM.ALLERIAInstCallbackInfo;
            if (rampInfo != null)
            {
                switch (e.State)
                {
                    case DriverRampTestExecutionState.Start:
                        rampInfo.Operate = rampInfo.RampStart;
                        App.DispatchInvoke(() =>
                        {
                            rampInfo.Res.InstResultA = rampInfo.Operate;
                            rampInfo.Res.UpdatePassFail();
                        });
                        VectorArray newFaultVectors1;
                        CalcFaultVectors(rampInfo.Res.FaultType, rampInfo.Operate, out newFaultVectors1);
                        e.FaultCurrents = newFaultVectors1;
                        break;
                    case DriverRampTestExecutionState.Increment:
                        // The exact float comparison works because the Min/Max clamp below assigns
                        // RampStop itself on the final step. For example, from 45 A to 55 A in
                        // 0.333 A steps, the 31st increment clamps to 55 and the next call stops.
                        if (rampInfo.Operate == rampInfo.RampStop)
                        {
                            e.Continue = false;
                            return;
                        }
                        if (e.IsContactClosed)
                        {
                            e.Continue = false;
                            return;
                        }
                        // The ramp direction comes from the two ends, not from the sign of the
                        // increment, so a negative RampIncrement still ramps correctly.
                        if (rampInfo.RampStop > rampInfo.RampStart)
                        {
                            rampInfo.Operate = Math.Min(rampInfo.Operate + Math.Abs(rampInfo.RampIncrement), rampInfo.RampStop);
                        }
                        else
                        {
                            rampInfo.Operate = Math.Max(rampInfo.Operate - Math.Abs(rampInfo.RampIncrement), rampInfo.RampStop);
                        }

                        App.DispatchInvoke(() =>
                        {
                            rampInfo.Res.InstResultA = rampInfo.Operate;
                            rampInfo.Res.UpdatePassFail();
                        });
                        VectorArray newFaultVectors2;
                        CalcFaultVectors(rampInfo.Res.FaultType, rampInfo.Operate, out newFaultVectors2);
                        e.FaultCurrents = newFaultVectors2;
                        break;
                }
            }
        }

        /// <summary>
        /// Collects every enabled fault type's pickup row and runs them all through the relay-type
        /// dispatch in Pickup_PlayRowsAsync.
        /// </summary>
        public async Task Pickup_PlayAsync()
        {
            if (ALLERIASettings.EnabledFaultTypes.NumFaultTypesEnabled == 0)
            {
                new MessageWindow(Properties.Resources.NoPhasesEnabled, false, true);
            }
            else
            {
                List<ALLERIAPickupResultsPerFaultTypeModel> FTRowsToRun = new List<ALLERIAPickupResultsPerFaultTypeModel>();

                foreach (var ftRow in PkpResults.FaultTypeResults)
                {
                    if (ALLERIASettings.EnabledFaultTypes.IsFaultTypeEnabled(ftRow.FaultType))
                    {
                        FTRowsToRun.Add(ftRow);
                    }
                }

                await Pickup_PlayRowsAsync(FTRowsToRun);
            }
        }

        /// <summary>
        /// A non-pickup argument is ignored. Otherwise only that row runs, after the same
        /// enabled-fault check.
        /// </summary>
        public async Task Pickup_PlayRowAsync (Object RowObj)
        {
            var ftRow = RowObj as ALLERIAPickupResultsPerFaultTypeModel;
            if (ftRow == null)
                return;
            if (ALLERIASettings.EnabledFaultTypes.NumFaultTypesEnabled == 0)
            {
                new MessageWindow(Properties.Resources.NoPhasesEnabled, false, true);
            }
            else
            {
                List<ALLERIAPickupResultsPerFaultTypeModel> FTRowsToRun = new List<ALLERIAPickupResultsPerFaultTypeModel>();
                FTRowsToRun.Add(ftRow);
                await Pickup_PlayRowsAsync(FTRowsToRun);
            }
        }

        /// <summary>
        /// Ramp state for the pickup DoRamp callbacks, with the same roles as the Inst version.
        /// Operate is written back as PickupResultA.
        /// </summary>
        class ALLERIAPickupCallbackInfo
        {
            public ALLERIAPickupResultsPerFaultTypeModel Res;
            public float Operate;
            public float RampStart;
            public float RampIncrement;
            public float RampStop;
        }
        /// <summary>
        /// Same selection as Pickup_PlayAsync, including the empty check and its message.
        /// </summary>
        private async Task Pickup_RetestAllAsync()
        {
            if (ALLERIASettings.EnabledFaultTypes.NumFaultTypesEnabled == 0)
            {
                new MessageWindow(Properties.Resources.NoPhasesEnabled, false, true);
            }
            else
            {
                List<ALLERIAPickupResultsPerFaultTypeModel> FTRowsToRun = new List<ALLERIAPickupResultsPerFaultTypeModel>();
                foreach (var ftRow in PkpResults.FaultTypeResults)
                {
                    if (ALLERIASettings.EnabledFaultTypes.IsFaultTypeEnabled(ftRow.FaultType))
                    {
                        FTRowsToRun.Add(ftRow);
                    }
                }

                await Pickup_PlayRowsAsync(FTRowsToRun);
            }
        }
        /// <summary>
        /// Skips rows already passed, and does nothing at all when every enabled row has passed.
        /// </summary>
        private async Task Pickup_RetestRemainingAsync()
        {
            if (ALLERIASettings.EnabledFaultTypes.NumFaultTypesEnabled == 0)
            {
                new MessageWindow(Properties.Resources.NoPhasesEnabled, false, true);
            }
            else
            {
                List<ALLERIAPickupResultsPerFaultTypeModel> FTRowsToRun = new List<ALLERIAPickupResultsPerFaultTypeModel>();

                foreach (var ftRow in PkpResults.FaultTypeResults)
                {
                    if (ALLERIASettings.EnabledFaultTypes.IsFaultTypeEnabled(ftRow.FaultType) &&
                        ftRow.PassFail != PassFailTypes.Pass)
                    {
                        FTRowsToRun.Add(ftRow);
                    }
                }
                if (FTRowsToRun.Count == 0)
                {
                    return;
                }

                await Pickup_PlayRowsAsync(FTRowsToRun);
            }
        }

        /// <summary>
        /// An EM relay with a non-IEC nameplate uses the disc-close-then-ramp method. Numerical
        /// relays and IEC EM relays use the single upward ramp.
        /// </summary>
        private async Task Pickup_PlayRowsAsync (List<ALLERIAPickupResultsPerFaultTypeModel> FTRowsToRun)
        {
            if(IsEMRelay && ALLERIASettings.NameplateFormat != NameplateFormats.IEC)
            {
                await Pickup_PlayRows_EM_Async(FTRowsToRun);
            }
            else
            {
                await Pickup_PlayRows_MP_Async(FTRowsToRun);
            }
        }

        /// <summary>
        /// A single ramp per row across a window around the pickup setting, passing FaultMs 250 to
        /// validation and DoRamp. Its loop structure, reset wait, lead prompts, abort handling and
        /// result rules match Inst_PlayRowsAsync.
        /// </summary>
        private async Task Pickup_PlayRows_MP_Async (List<ALLERIAPickupResultsPerFaultTypeModel> FTRowsToRun)
        {
            Driver.ALLERIA_StartTest(ALLERIAViews.Pickup.ToString(),0,0);
            Driver.Configure(PkpSettings.BinaryInput, 3);

            await Task.Run(() =>
            {
                var faultTypesToLabelConverter = new FaultTypesToLabelConverter();
                var minOrMaxFromPctExpectedConverter = new MinOrMaxFromPctExpectedConverter();

                bool bConnectForNumPhasesSelected = (Driver.GetNumCurrents() < 3);

                bool bFirst = true;
                float fResetSeconds = ResetSeconds;
                String strConnectForFtChange = "";
                foreach (var ftRow in FTRowsToRun)
                {
                    if (Driver.IsAborted)
                        break;

                    if(!bFirst && fResetSeconds > 0)
                    {
                        DateTime resetStartTime = DateTime.Now;
                        while(Driver.IsTestRunning && !Driver.IsAborted)
                        {
                            double resetDtSeconds = fResetSeconds - (DateTime.Now - resetStartTime).TotalSeconds;
                            if( resetDtSeconds <= 0) { break; }

                            String timeRemainingStr
                                = $"{ resetDtSeconds:F0}";
                            App.DispatchInvoke(() => 
                            { 
                                return AbortButtonText = string.Format(Properties.Resources.Abort_ResetCountdown_SecondsRemaining, timeRemainingStr); 
                            });
                            Thread.Sleep(250);
                        }
                    }
                    bFirst = false;

                    Driver.IsSimulateContact = false;
                    var ftStr = faultTypesToLabelConverter.Convert(new object[] { ftRow.FaultType, App.RTMSCfg.FaultLabelType }, typeof(EnabledFaultTypes), null, System.Globalization.CultureInfo.CurrentCulture).ToString();

                    var testPt = ftRow;
                    App.DispatchInvoke(() =>
                    {
                        testPt.Init();
                        testPt.TripStatus = TripStatusTypes.TestInProgress;
                        testPt.PickupExpectedA = ALLERIASettings.Pickup;
                        testPt.UpdateMinMax(PkpSettings.PctTolerance);
                    });

                    var op = testPt.PickupExpectedA;
                    // The ramp window is built the same way as for Inst. Here the step is 1/100 of
                    // the pickup, so 5 A steps by 0.05 A.
                    var op_minMaxArgs = new object[] { PkpSettings.PctTolerance + 1, op };
                    var rampStart = (float)minOrMaxFromPctExpectedConverter.Convert(op_minMaxArgs, typeof(float), "-1", System.Globalization.CultureInfo.CurrentCulture);
                    var rampStop = (float)minOrMaxFromPctExpectedConverter.Convert(op_minMaxArgs, typeof(float), "1", System.Globalization.CultureInfo.CurrentCulture);

                    var cbInfo = new ALLERIAPickupCallbackInfo()
                    {
                        Res = ftRow,
                        RampStart = rampStart,
                        RampIncrement = Math.Max(0.0010F, (op / 100.0F)),
                        RampStop = rampStop,
                    };

                    VectorArray faultCurrents;
                    int faultMs = 250;
                    // Validation uses the expected pickup at 250 ms. On failure the helper has
                    // already set the status text, so the row is only cleared and the loop moves
                    // on.
                    if (CalcAndValidateFaultVectors(ftRow.FaultType, testPt.PickupExpectedA, faultMs, ftStr, out faultCurrents) != true)
                    {
                        App.DispatchInvoke(() =>
                        {
                            testPt.Init();
                        });
                    }
                    else
                    {
                        if (bConnectForNumPhasesSelected)
                        {
                            if (ftStr != strConnectForFtChange)
                            {
                                if (!ShowChangeLeadsForFaultTypeMsgBox(ftStr))
                                {
                                    App.DispatchInvoke(() =>
                                    {
                                        testPt.Init();
                                    });
                                    break;
                                }
                                strConnectForFtChange = ftStr;
                            }
                        }

                        var doRamp = new DriverTestExecution(Driver);
                        var rampTestRes
                            = doRamp.DoRamp(new DriverRampTestExecutionParams()
                            {
                                FaultMs = faultMs,
                                OnUIUpdateCallback = Pickup_TestExecUIUpdateCallback,
                                OnRampIncrementCallback = Pickup_RampCalcCallback,
                                CallbackData = cbInfo
                            });

                        // On abort the row is marked not tested with a zero result, and no other
                        // rows run.
                        if (Driver.IsAborted)
                        {
                            testPt.TripStatus = TripStatusTypes.NotDefinedOrTested;
                            testPt.PickupResultA = 0F;
                            testPt.UpdatePassFail();
                            break;
                        }
                        else
                        {
                            Driver.AllOff();
                            if (Driver.IsSimulateContact)
                            {
                                Driver.IsSimulateContact = false;
                                testPt.TripStatus = TripStatusTypes.Trip;
                                testPt.PickupResultA = ((ALLERIAPickupCallbackInfo)rampTestRes.TripValue).Operate;
                                testPt.UpdatePassFail();
                            }
                            else if (rampTestRes.IsContactClosed)
                            {
                                testPt.TripStatus = TripStatusTypes.Trip;
                                testPt.PickupResultA = ((ALLERIAPickupCallbackInfo)rampTestRes.TripValue).Operate;
                                testPt.UpdatePassFail();

                            }
                            else
                            {
                                testPt.TripStatus = TripStatusTypes.NoTrip;
                                testPt.PickupResultA = ((ALLERIAPickupCallbackInfo)rampTestRes.TripValue).Operate;
                                testPt.UpdatePassFail();
                            }
                        }
                    }
                }
                Driver.ALLERIA_EndTest(ALLERIAViews.Pickup.ToString(), GetOverallPassFailForView(ALLERIAViews.Pickup));
            });
        }

        /// <summary>
        /// Pickup method for EM relays, in three stages per row. First a single shot at twice
        /// pickup must close the contact. Then current ramps down with the contact sense inverted
        /// until the inverted input reports closed. Finally, with normal sense, it ramps up from
        /// that level to twice pickup, and the level where the contact closes becomes the result. A
        /// stage that ends with no closed contact and no simulated press clears the row.
        /// </summary>
        private async Task Pickup_PlayRows_EM_Async (List<ALLERIAPickupResultsPerFaultTypeModel> FTRowsToRun)
        {
            Driver.ALLERIA_StartTest(ALLERIAViews.Pickup.ToString(), 0, 0);
            // The debounce of at least 500 ms is set on a newly built settings object, so
            // PkpSettings.BinaryInput keeps its stored debounce.
            var ezibinaryInputSettings = new BinaryInputSettingsModel(PkpSettings.BinaryInput);
            if ( IsEMRelay )
            {
                ezibinaryInputSettings.DebounceMs = Math.Max(ezibinaryInputSettings.DebounceMs, 500);
            }
            Driver.Configure(ezibinaryInputSettings, 3);

            await Task.Run(() =>
            {
                var faultTypesToLabelConverter = new FaultTypesToLabelConverter();
                var minOrMaxFromPctExpectedConverter = new MinOrMaxFromPctExpectedConverter();

                bool bConnectForNumPhasesSelected = (Driver.GetNumCurrents() < 3);

                bool bFirst = true;
                float fResetSeconds = ResetSeconds;
                String strConnectForFtChange = "";
                foreach (var ftRow in FTRowsToRun)
                {
                    if (Driver.IsAborted)
                        break;

                    if (!bFirst && fResetSeconds > 0)
                    {
                        DateTime resetStartTime = DateTime.Now;
                        while (Driver.IsTestRunning && !Driver.IsAborted)
                        {
                            double resetDtSeconds = fResetSeconds - (DateTime.Now - resetStartTime).TotalSeconds;
                            if (resetDtSeconds <= 0) { break; }

                            String timeRemainingStr
                                = $"{ resetDtSeconds:F0}";
                            App.DispatchInvoke(() =>
                            {
                                return AbortButtonText = string.Format(Properties.Resources.Abort_ResetCountdown_SecondsRemaining, timeRemainingStr);
                            });
                            Thread.Sleep(250);
                        }
                    }
                    bFirst = false;

                    Driver.IsSimulateContact = false;
                    var ftStr = faultTypesToLabelConverter.Convert(new object[] { ftRow.FaultType, App.RTMSCfg.FaultLabelType }, typeof(EnabledFaultTypes), null, System.Globalization.CultureInfo.CurrentCulture).ToString();

                    var testPt = ftRow;
                    App.DispatchInvoke(() =>
                    {
                        testPt.Init();
                        testPt.TripStatus = TripStatusTypes.TestInProgress;
                        testPt.PickupExpectedA = ALLERIASettings.Pickup;
                        testPt.UpdateMinMax(PkpSettings.PctTolerance);
                    });

                    // The shot lasts at least 10 s, or 1.2 times the curve time at twice pickup if
                    // that is longer. For example, 12 s at ×2 gives 14400 ms, while 5 s gives 6000
                    // ms and the 10000 ms floor stays. A NaN interpolation keeps 10000.
                    int faultMs = 10000;
                    var curveSecondsAtX2 = MathExtensions.InterpolateYFromCurve(2.0D, CurvePoints, MathExtensions.InterpolateKnownEqualMode.ReturnMin);
                    if(!Double.IsNaN(curveSecondsAtX2))
                    {
                        faultMs = Math.Max(faultMs, (int)(curveSecondsAtX2 * 1000.0 * 1.2));
                    }
                    VectorArray faultCurrents;
                    // Validates at twice the expected pickup for the full shot length, the level
                    // actually applied in the first stage.
                    if (CalcAndValidateFaultVectors(ftRow.FaultType, testPt.PickupExpectedA * 2.0F, faultMs, ftStr, out faultCurrents) != true)
                    {
                        App.DispatchInvoke(() =>
                        {
                            testPt.Init();
                        });
                    }
                    else
                    {
                        if (bConnectForNumPhasesSelected)
                        {
                            if (ftStr != strConnectForFtChange)
                            {
                                if (!ShowChangeLeadsForFaultTypeMsgBox(ftStr))
                                {
                                    App.DispatchInvoke(() =>
                                    {
                                        testPt.Init();
                                    });
                                    break;
                                }
                                strConnectForFtChange = ftStr;
                            }
                        }
                        // Shows the applied twice-pickup level in the result while the shot runs.
                        App.DispatchInvoke(() =>
                        {
                            testPt.PickupResultA = testPt.PickupExpectedA * 2.0F;
                        });
                       

                        // Only Pickup_EMDiscCloseTestExecUIUpdateCallback is passed, so this stage
                        // reports countdowns and has no ramp callback.
                        var doShot = new DriverTestExecution(Driver);

                        var discCloseRes
                            = doShot.DoShot(new DriverShotTestExecutionParams()
                            {
                                FaultMs = faultMs,
                                FaultCurrents = faultCurrents,
                                OnUIUpdateCallback = Pickup_EMDiscCloseTestExecUIUpdateCallback,
                                CallbackData = ftRow
                            });

                        if (Driver.IsAborted)
                        {
                            App.DispatchInvoke(() =>
                            {
                                testPt.Init();
                            });
                            break;
                        }

                        // No closed contact and no simulated press means the first stage failed.
                        // The row is cleared and no ramp follows.
                        if(!discCloseRes.IsContactClosed && !Driver.IsSimulateContact)
                        {
                            App.DispatchInvoke(() =>
                            {
                                testPt.Init();
                            });
                        }
                        else
                        {
                            Driver.IsSimulateContact = false;

                            // The second stage watches the input with its NormallyClosed sense
                            // inverted. PkpSettings.BinaryInput itself is left as stored, and the
                            // monitor is set back to it before the third stage.
                            var ezibinaryInputSettings2 = new BinaryInputSettingsModel();
                            ezibinaryInputSettings2.Copy(PkpSettings.BinaryInput);
                            ezibinaryInputSettings2.IsNormallyClosed = !ezibinaryInputSettings2.IsNormallyClosed;

                            Driver.ConfigureMonitor(ezibinaryInputSettings2);

                            var pickupExpectedA = testPt.PickupExpectedA;

                            // The start is 1.1 times the expected pickup, but never below 1.03
                            // times the converter's result for PctTolerance with parameter "1".
                            // For example, pickup 5 A gives 5.5 A unless the converter returns
                            // more than about 5.34 A.
                            var op_minMaxArgs = new object[] { PkpSettings.PctTolerance, pickupExpectedA };
                            var expectedMin = (float)minOrMaxFromPctExpectedConverter.Convert(op_minMaxArgs, typeof(float), "1", System.Globalization.CultureInfo.CurrentCulture);

                            var rampStart = pickupExpectedA * 1.1F;
                            var minRampStartA = expectedMin * 1.03F;

                            rampStart = Math.Max(rampStart, minRampStartA);

                            // Ramps down to half the start level. For example, a start of 5.5 A
                            // ramps to 2.75 A in steps of 0.05 A. The negative increment has no
                            // effect on direction, because the callback compares the two ends.
                            var cbInfo = new ALLERIAPickupCallbackInfo()
                            {
                                Res = ftRow,
                                RampStart = rampStart,
                                RampIncrement = -Math.Max(0.0010F, (pickupExpectedA / 100.0F)),
                                RampStop = rampStart/2.0F,
                            };

                            var doRamp = new DriverTestExecution(Driver);
                            // Each ramp in this method passes FaultMs 1000 to DoRamp, whereas the
                            // first-stage shot uses the longer faultMs.
                            var EMPickupTestRes
                                = doRamp.DoRamp(new DriverRampTestExecutionParams()
                                {
                                    FaultMs = 1000,
                                    OnUIUpdateCallback = Pickup_TestExecUIUpdateCallback,
                                    OnRampIncrementCallback = Pickup_RampCalcCallback,
                                    CallbackData = cbInfo
                                });

                            if (Driver.IsAborted)
                            {
                                App.DispatchInvoke(() =>
                                {
                                    testPt.Init();
                                });
                                break;
                            }

                            if (!EMPickupTestRes.IsContactClosed && !Driver.IsSimulateContact)
                            {
                                App.DispatchInvoke(() =>
                                {
                                    testPt.Init();
                                });
                            }
                            else
                            {
                                // The third ramp starts from PickupResultA.
                                // Pickup_RampCalcCallback set this to the last level of the
                                // downward ramp, and the ramp rises from there to twice the
                                // expected pickup.
                                Driver.IsSimulateContact = false;

                                Driver.ConfigureMonitor(PkpSettings.BinaryInput);
                                var PickupExp = testPt.PickupExpectedA;
                                var maxOpv2 = PickupExp * 2.0F;

                                var cbInfo2 = new ALLERIAPickupCallbackInfo()
                                {
                                    Res = ftRow,
                                    RampStart = ftRow.PickupResultA,
                                    RampIncrement = Math.Max(0.0010F, (PickupExp / 100.0F)),
                                    RampStop = maxOpv2,
                                };

                                var doRamp2 = new DriverTestExecution(Driver);
                                var EMPickupTestRes2
                                    = doRamp2.DoRamp(new DriverRampTestExecutionParams()
                                    {
                                        FaultMs = 1000,
                                        OnUIUpdateCallback = Pickup_TestExecUIUpdateCallback,
                                        OnRampIncrementCallback = Pickup_RampCalcCallback,
                                        CallbackData = cbInfo2
                                    });

                                // On abort in the last stage, the row is reset through
                                // App.DispatchInvoke before leaving the loop.
                                if (Driver.IsAborted)
                                {
                                    App.DispatchInvoke(() =>
                                    {
                                        ftRow.TripStatus = TripStatusTypes.NotDefinedOrTested;
                                        ftRow.PickupResultA = 0F;
                                        ftRow.UpdatePassFail();
                                    });
                                    break;
                                }

                                // Switching off, classifying the trip and storing the last ramp
                                // level all run in one App.DispatchInvoke call, following the same
                                // three-way rule as the other ramps.
                                App.DispatchInvoke(() =>
                                {
                                    Driver.AllOff();
                                    if (Driver.IsSimulateContact)
                                    {
                                        Driver.IsSimulateContact = false;
                                        ftRow.TripStatus = TripStatusTypes.Trip;
                                        ftRow.PickupResultA = ((ALLERIAPickupCallbackInfo)EMPickupTestRes2.TripValue).Operate;
                                        ftRow.UpdatePassFail();
                                    }
                                    else if (EMPickupTestRes2.IsContactClosed)
                                    {
                                        ftRow.TripStatus = TripStatusTypes.Trip;
                                        ftRow.PickupResultA = ((ALLERIAPickupCallbackInfo)EMPickupTestRes2.TripValue).Operate;
                                        ftRow.UpdatePassFail();
                                    }
                                    else
                                    {
                                        ftRow.TripStatus = TripStatusTypes.NoTrip;
                                        ftRow.PickupResultA = ((ALLERIAPickupCallbackInfo)EMPickupTestRes2.TripValue).Operate;
                                        ftRow.UpdatePassFail();
                                    }
                                });
                            }
                        }
                    }
                }

                // Closes the pickup test with the grade of the enabled rows, including when the
                // loop ended early.
                Driver.ALLERIA_EndTest(ALLERIAViews.Pickup.ToString(), GetOverallPassFailForView(ALLERIAViews.Pickup));
            });
        }
        /// <summary>
        /// Same countdown and banner handling as the Inst callback, but used for the pickup ramps.
        /// </summary>
        private void Pickup_TestExecUIUpdateCallback(DriverShotTestExecutionCallbackInfo e)
        {
            switch (e.State)
            {
                case DriverTestExecutionState.IRIG:
                    AbortButtonText = String.Format(Properties.Resources.Abort_IRIGCountDown_SecondsRemaining_Fmt, e.TimeRemainingOrElapsedMs / 1000);
                    break;
                case DriverTestExecutionState.Prefault:
                    AbortButtonText = String.Format(Properties.Resources.Abort_PrefaultCountdown_MsRemaining_Fmt,e.TimeRemainingOrElapsedMs);
                    break;
                case DriverTestExecutionState.Fault:
                    AbortButtonText = Properties.Resources.ABORT_Banner_Text;
                    break;
                case DriverTestExecutionState.Done:
                    AbortButtonText = Properties.Resources.ABORT_Banner_Text;
                    break;
            }
        }
        /// <summary>
        /// Same stepping rules as Inst_RampCalcCallback, but writing PickupResultA. On the EM
        /// downward ramp from 5.5 A toward 2.75 A it applies 5.45, then 5.40 and so on, until the
        /// contact closes or it is clamped onto 2.75.
        /// </summary>
        private void Pickup_RampCalcCallback(DriverRampTestIncrementCallbackInfo e)
        {
            var rampInfo = e.CallbackData as ALLERIAPickupCallbackInfo;
            if (rampInfo != null)
            {
                switch (e.State)
                {
                    case DriverRampTestExecutionState.Start:
                        rampInfo.Operate = rampInfo.RampStart;
                        App.DispatchInvoke(() =>
                        {
                            rampInfo.Res.PickupResultA = rampInfo.Operate;
                            rampInfo.Res.UpdatePassFail();
                        });
                        VectorArray newFaultVectors1;
                        CalcFaultVectors(rampInfo.Res.FaultType, rampInfo.Operate, out newFaultVectors1);
                        e.FaultCurrents = newFaultVectors1;
                        break;
                    case DriverRampTestExecutionState.Increment:
                        if (rampInfo.Operate == rampInfo.RampStop)
                        {
                            e.Continue = false;
                            return;
                        }
                        if (e.IsContactClosed)
                        {
                            e.Continue = false;
                            return;
                        }
                        if (rampInfo.RampStop > rampInfo.RampStart)
                        {
                            rampInfo.Operate = Math.Min(rampInfo.Operate + Math.Abs(rampInfo.RampIncrement), rampInfo.RampStop);
                        }
                        else
                        {
                            rampInfo.Operate = Math.Max(rampInfo.Operate - Math.Abs(rampInfo.RampIncrement), rampInfo.RampStop);
                        }

                        App.DispatchInvoke(() =>
                        {
                            rampInfo.Res.PickupResultA = rampInfo.Operate;
                            rampInfo.Res.UpdatePassFail();
                        });
                        VectorArray newFaultVectors2;
                        CalcFaultVectors(rampInfo.Res.FaultType, rampInfo.Operate, out newFaultVectors2);
                        e.FaultCurrents = newFaultVectors2;
                        break;
                }
            }
        }


        /// <summary>
        /// Countdown handler for the EM disc-close shot. Unlike the other handlers, it sends the
        /// Done banner reset through App.DispatchInvoke explicitly.
        /// </summary>
        private void Pickup_EMDiscCloseTestExecUIUpdateCallback(DriverShotTestExecutionCallbackInfo e)
        {
            switch (e.State)
            {
                case DriverTestExecutionState.IRIG:
                    AbortButtonText = String.Format(Properties.Resources.Abort_IRIGCountDown_SecondsRemaining_Fmt, e.TimeRemainingOrElapsedMs / 1000);
                    break;
                case DriverTestExecutionState.Prefault:
                    AbortButtonText = String.Format(Properties.Resources.Abort_PrefaultCountdown_MsRemaining_Fmt, e.TimeRemainingOrElapsedMs);
                    break;
                case DriverTestExecutionState.Fault:
                    AbortButtonText = Properties.Resources.ABORT_Banner_Text;
                    break;
                case DriverTestExecutionState.Done:
                    App.DispatchInvoke(() =>
                    {
                        AbortButtonText = Properties.Resources.ABORT_Banner_Text;
                    });
                    break;
            }
        }

        /// <summary>
        /// Runs every timing result row, and passed rows are included again.
        /// </summary>
        public async Task Timing_PlayAsync()
        {
            await Timing_PromptFtToPlayAsync(TimResults.Rows.ToList(), true);
        }
        /// <summary>
        /// Maps the clicked setting row to its result row by Guid. An unmatched or wrong-typed
        /// argument leaves the list empty, so the NothingToTest message appears.
        /// </summary>
        public async Task Timing_PlayRowAsync (Object RowObj)
        {
            List<ALLERIATimingResultsRowModel> Rows = new List<ALLERIATimingResultsRowModel>();
            var testPointSetting = RowObj as ALLERIATimingSettingsRowModel;
            if (testPointSetting != null)
            {
                var resRow = GetTimResultRowForSetting(testPointSetting);
                if (resRow != null)
                {
                    Rows.Add(resRow);
                }
            }
            await Timing_PromptFtToPlayAsync(Rows.ToList(), true);
        }
        /// <summary>
        /// Takes the chosen row and every row after it in TimResults.Rows order. Passed fault types
        /// are skipped because bReRunPassRows is false.
        /// </summary>
        public async Task Timing_PlayRemainingRowsAsync(Object RowObj)
        {
            List<ALLERIATimingResultsRowModel> Rows = new List<ALLERIATimingResultsRowModel>();

            var testPointSetting = RowObj as ALLERIATimingSettingsRowModel;
            if (testPointSetting != null)
            {
                var firstResToTestRow = GetTimResultRowForSetting(testPointSetting);
                if (firstResToTestRow != null)
                {
                    bool bGoNow = false;
                    foreach (var resRow in TimResults.Rows)
                    {
                        if (resRow == firstResToTestRow)
                        {
                            bGoNow = true;
                        }
                        if (bGoNow)
                        {
                            Rows.Add(resRow);
                        }
                    }
                }
            }
            
            await Timing_PromptFtToPlayAsync(Rows, false);
        }

        /// <summary>
        /// Chooses which fault types to time. No enabled fault type or no rows gives a message.
        /// Exactly one enabled fault type runs at once. More than one shows a picker with each
        /// enabled type plus an all-types item, and each item is an Action that fills rowsToTest.
        /// An empty selection also ends with the NothingToTest message.
        /// </summary>
        private async Task Timing_PromptFtToPlayAsync(List<ALLERIATimingResultsRowModel> Rows, bool bReRunPassRows)
        {
            if (ALLERIASettings.EnabledFaultTypes.NumFaultTypesEnabled == 0)
            {
                new MessageWindow(Properties.Resources.NoPhasesEnabled, false, true);
            }
            else if (Rows.Count == 0)
            {
                new MessageWindow(Properties.Resources.NothingToTest, false, true);
            }
            else if (ALLERIASettings.EnabledFaultTypes.NumFaultTypesEnabled == 1)
            {
                //Just play now
                List<ALLERIATimingFTRowData> rowsToTest = new List<ALLERIATimingFTRowData>();
                ALLERIASettings.EnabledFaultTypes.ForeachEnabledFt((ft) =>
                {
                    Timing_GetFTRowsToTest(Rows, rowsToTest, ft, bReRunPassRows);
                });
                if (rowsToTest.Count > 0)
                {
                    await Timing_PlayRowsAsync(rowsToTest);
                }
                else
                {
                    new MessageWindow(Properties.Resources.NothingToTest, false, true);
                }
            }
            else
            {
                //Show picker
                List<ALLERIATimingFTRowData> rowsToTest = new List<ALLERIATimingFTRowData>();
                var faultTypesToLabelConverter = new FaultTypesToLabelConverter();
                var SelectFtPicker = new Picker()
                {
                    Owner = Application.Current.MainWindow
                };
                ALLERIASettings.EnabledFaultTypes.ForeachEnabledFt((ft) =>
                {
                    SelectFtPicker.Items.Add(new PickerItem()
                    {
                        Text = faultTypesToLabelConverter.Convert(new object[] { ft, App.RTMSCfg.FaultLabelType }, typeof(EnabledFaultTypes), null, System.Globalization.CultureInfo.CurrentCulture).ToString(),
                        RetVal = new Action(() =>
                        {
                            Timing_GetFTRowsToTest(Rows, rowsToTest, ft, bReRunPassRows);
                        }
                        )
                    });
                });
                SelectFtPicker.Items.Add(new PickerItem()
                {
                    Text = Properties.Resources.AllFaultTypes,
                    RetVal = new Action(() =>
                    {
                        ALLERIASettings.EnabledFaultTypes.ForeachEnabledFt((ft) =>
                        {
                            Timing_GetFTRowsToTest(Rows, rowsToTest, ft, bReRunPassRows);
                        });
                    }
                    )
                });
                // The chosen item's Action runs only after the dialog closes with true. Cancelling
                // therefore leaves rowsToTest empty and starts no test.
                if (SelectFtPicker.ShowDialog() == true)
                {
                    ((Action)SelectFtPicker.RetVal).Invoke();
                    if (rowsToTest.Count > 0)
                    {
                        await Timing_PlayRowsAsync(rowsToTest);
                    }
                    else
                    {
                        new MessageWindow(Properties.Resources.NothingToTest, false, true);
                    }
                }
            }
        }

        /// <summary>
        /// Appends one work item per result row for the given fault type. Called once per fault
        /// type, it orders the work by fault type first and by row second, so a lead change is
        /// asked for at most once per fault type. The condition reduces to bReRunPassRows, or the
        /// result not being Pass.
        /// </summary>
        private void Timing_GetFTRowsToTest(List<ALLERIATimingResultsRowModel> srcRows, List<ALLERIATimingFTRowData> rowsToTest, FaultTypes ft, bool bReRunPassRows)
        {
            foreach (var resRow in srcRows)
            {
                var ftRow = resRow.GetFtResult(ft);
                if (bReRunPassRows || (!bReRunPassRows && ftRow.PassFail != PassFailTypes.Pass))
                {
                    rowsToTest.Add(new ALLERIATimingFTRowData()
                    {
                        Setting = GetTimSettingRowForResult(resRow),
                        Result = resRow,
                        FaultType = ft,
                        FtResult = ftRow
                    });
                }
            }
        }

        /// <summary>
        /// Used by the RTMS retest. It runs every enabled fault type on every row with no picker,
        /// and does nothing when the list is empty.
        /// </summary>
        private async Task Timing_RetestAllAsync()
        {
            List<ALLERIATimingFTRowData> rowsToTest = new List<ALLERIATimingFTRowData>();
            ALLERIASettings.EnabledFaultTypes.ForeachEnabledFt((ft) =>
            {
                Timing_GetFTRowsToTest(TimResults.Rows.ToList(), rowsToTest, ft, true);
            });
            if (rowsToTest.Count > 0)
            {
                await Timing_PlayRowsAsync(rowsToTest);
            }
        }
        /// <summary>
        /// Like Timing_RetestAllAsync, but results already at Pass are left out.
        /// </summary>
        private async Task Timing_RetestRemainingAsync()
        {
            List<ALLERIATimingFTRowData> rowsToTest = new List<ALLERIATimingFTRowData>();
            ALLERIASettings.EnabledFaultTypes.ForeachEnabledFt((ft) =>
            {
                Timing_GetFTRowsToTest(TimResults.Rows.ToList(), rowsToTest, ft, false);
            });
            if (rowsToTest.Count > 0)
            {
                await Timing_PlayRowsAsync(rowsToTest);
            }
        }
        /// <summary>
        /// Times each work item with one shot at the row's test current. The shot lasts up to five
        /// seconds past the row's maximum time, capped by the driver's limit. The trip time or
        /// simulated press is written to the fault-type result, which is then regraded together
        /// with its row's overall grade. For EMWithInst relays the user must first confirm a
        /// prompt, and declining starts nothing.
        /// </summary>
        private async Task Timing_PlayRowsAsync (List<ALLERIATimingFTRowData> FTRowsToRun)
        {
            bool bContinue = true;
            if (ALLERIASettings.RelayType == EZIEMRelayTypes.EMWithInst)
            {
                App.DispatchInvoke(() =>
                {
                    var mw = new MessageWindow(Properties.Resources.EMInstTiming_ParallelPickupAndTimingContact, true, false);
                    if (mw.ShowDialog() == false)
                    {
                        bContinue = false;
                    }
                }
                );
            }
            if (!bContinue)
                return;

            // Called after the prompt, so a declined confirmation leaves no started test.
            Driver.ALLERIA_StartTest(ALLERIAViews.Timing.ToString());
            Driver.Configure(TimSettings.BinaryInput, 3);

            await Task.Run(() =>
            {
                var faultTypesToLabelConverter = new FaultTypesToLabelConverter();

                bool bConnectForNumPhasesSelected = (Driver.GetNumCurrents() < 3);

                bool bFirst = true;
                float fResetSeconds = ResetSeconds;
                String strConnectForFtChange = "";
                foreach (var ftRow in FTRowsToRun)
                {
                    if (Driver.IsAborted)
                        break;

                    if (!bFirst && fResetSeconds > 0)
                    {
                        DateTime resetStartTime = DateTime.Now;
                        while (Driver.IsTestRunning && !Driver.IsAborted)
                        {
                            double resetDtSeconds = fResetSeconds - (DateTime.Now - resetStartTime).TotalSeconds;
                            if( resetDtSeconds <= 0) { break; }

                            String timeRemainingStr
                                = $"{ resetDtSeconds:F0}";
                            App.DispatchInvoke(() =>
                            {
                                return AbortButtonText = string.Format(Properties.Resources.Abort_ResetCountdown_SecondsRemaining, timeRemainingStr);
                            });
                            Thread.Sleep(250);
                        }

                        // Stops here as well, so an abort pressed during the reset wait does not
                        // fire one more shot.
                        if (Driver.IsAborted) { break; }
                    }
                    bFirst = false;

                    Driver.IsSimulateContact = false;
                    var ftStr = faultTypesToLabelConverter.Convert(new object[] { ftRow.FaultType, App.RTMSCfg.FaultLabelType }, typeof(EnabledFaultTypes), null, System.Globalization.CultureInfo.CurrentCulture).ToString();


                    // Clears the fault-type result and its time before the shot, so the live arrow
                    // starts from 0 s.
                    var testPt = ftRow.FtResult;
                    App.DispatchInvoke(() =>
                    {
                        testPt.Init();
                        testPt.TripStatus = TripStatusTypes.TestInProgress;
                        testPt.TimeSeconds = 0.0F;
                    });

                    VectorArray faultCurrents;
                    // The currents are built at the setting row's TestCurrentA, which is Multiple
                    // × Pickup.
                    if (CalcFaultVectors(ftRow.FaultType, ftRow.Setting.TestCurrentA, out faultCurrents) != true)
                    {
                        App.DispatchInvoke(() =>
                        {
                            SetStatusText(String.Format(Properties.Resources.TooFewChannelForFaultTypeFmt, ftStr));
                            testPt.Init();
                        });
                    }
                    else
                    {
                        // Asks for MaxTimeS plus 5 s. For example, MaxTimeS 2.4 asks for 7400 ms.
                        // If the driver allows less than the expected trip time (ExpectedTimeS 2.0
                        // needs 2000 ms), the row is skipped with the over-current status.
                        // Otherwise the shot runs for the allowed length.
                        var requestedApplyMs = (int)((ftRow.Setting.MaxTimeS + 5) * 1000);
                        int maxApplyMs = Driver.GetMaxApplyTimeForCurrents(faultCurrents, requestedApplyMs);
                        if (maxApplyMs < (int)(ftRow.Setting.ExpectedTimeS * 1000))
                        {
                            App.DispatchInvoke(() =>
                            {
                                SetStatusText(Properties.Resources.Status_ErrorTestValuesExceedMaxCurrent);
                                testPt.Init();
                            });
                        }
                        else
                        {
                            if (bConnectForNumPhasesSelected)
                            {
                                if (ftStr != strConnectForFtChange)
                                {
                                    if (!ShowChangeLeadsForFaultTypeMsgBox(ftStr))
                                    {
                                        App.DispatchInvoke(() =>
                                        {
                                            testPt.Init();
                                        });
                                        break;
                                    }
                                    strConnectForFtChange = ftStr;
                                }
                            }

                            // Post-fault vectors with up to three channels, all switched off, so
                            // current stops as soon as the fault phase ends.
                            var zeroCurrents = new VectorArray(Math.Min(3, Driver.GetNumCurrents()));
                            zeroCurrents.AllOnOff(false);

                            var doTest = new DriverTestExecution(Driver);
                            var testRes = doTest.DoShot(new DriverShotTestExecutionParams()
                            {
                                FaultMs = maxApplyMs,
                                FaultCurrents = faultCurrents,
                                PostFaultCurrents = zeroCurrents,
                                OnUIUpdateCallback = Timing_TestExecUIUpdateCallback,
                                CallbackData = ftRow
                            });

                            // Classified in this order: abort gives not tested, a closed contact
                            // gives Trip with the driver's time, a simulated press gives Trip with
                            // the last elapsed time from the Fault callback, and anything else
                            // gives NoTrip with the driver's time. Both grades are then refreshed.
                            App.DispatchInvoke(() =>
                            {
                                if (Driver.IsAborted)
                                {
                                    testPt.TimeSeconds = 0.0F;
                                    testPt.TripStatus = TripStatusTypes.NotDefinedOrTested;
                                }
                                else if (testRes.IsContactClosed)
                                {
                                    testPt.TimeSeconds = (float)testRes.TripTimeMs / 1000.0F;
                                    testPt.TripStatus = TripStatusTypes.Trip;
                                }
                                else if (Driver.IsSimulateContact)
                                {
                                    Driver.IsSimulateContact = false;
                                    testPt.TripStatus = TripStatusTypes.Trip;
                                }
                                else
                                {
                                    testPt.TimeSeconds = (float)testRes.TripTimeMs / 1000.0F;
                                    testPt.TripStatus = TripStatusTypes.NoTrip;
                                }
                                UpdateTimFTResult(ftRow.Setting, ftRow.FtResult);
                                UpdateTimOverallPassFail(ftRow.Result);
                            });

                            // After an abort nothing more is sent to the driver.
                            if (!Driver.IsAborted)
                            {
                                Driver.AllOff();
                            }
                        }
                    }
                }
                // Clears the chart arrow once all rows are done, however the loop ended.
                App.DispatchInvoke(() =>
                {
                    TimArrow.TestPoint = null;
                    TimArrow.FromX = 0.0D;
                    TimArrow.FromY = 0.0D;
                    TimArrow.ToX = 0.0D;
                    TimArrow.ToY = 0.0D;
                }
                );

                Driver.ALLERIA_EndTest(ALLERIAViews.Timing.ToString(), GetOverallPassFailForView(ALLERIAViews.Timing));
            });
        }

        /// <summary>
        /// Builds up to three current vectors for a fault type at amplitude fAmp. Numerical relays
        /// get A 0°/B 180°/C 180° for A, A 300°/B 120°/C 300° for B, and A 60°/B 60°/C 240° for C.
        /// EM relays drive the one phase only. Two-phase faults get A 0°/B 180° for AB, B 120°/C
        /// 300° for BC and A 60°/C 240° for CA, and ABC gets 0/120/240. N and any relay with fewer
        /// than three channels drive channel A only.
        /// </summary>
        private bool CalcFaultVectors (FaultTypes Ft, float fAmp, out VectorArray faultCurrents)
        {
            bool bSuccess = true;
            bool isEMRelay = IsEMRelay;
            // The arrays are indexed both by channel number and by (int)FaultTypes.FT_A/FT_B/FT_C,
            // so those casts must give 0, 1 and 2. An alpha of 0 means keep the default i × 120°.
            float[] alphas = new float[]
            {
                0,0,0,0
            };
            bool[] faultedPhases = new bool[]
            {
                false,false,false,false//A,B,C,N
            };
            int NumRelayCurrents = Driver.GetNumCurrents();
            if(NumRelayCurrents < 3)
            {
                faultedPhases[(int)FaultTypes.FT_A] = true;
            }
            else
            {
                switch (Ft)
                {
                    case FaultTypes.FT_A:
                        if (isEMRelay)
                        {
                            faultedPhases[(int)FaultTypes.FT_A] = true;
                        }
                        else
                        {
                            faultedPhases[(int)FaultTypes.FT_A] = true;
                            faultedPhases[(int)FaultTypes.FT_B] = true;
                            faultedPhases[(int)FaultTypes.FT_C] = true;
                            alphas[(int)FaultTypes.FT_B] = 180.0F;
                            alphas[(int)FaultTypes.FT_C] = 180.0F;
                        }
                        break;
                    case FaultTypes.FT_B:
                        if (isEMRelay)
                        {
                            faultedPhases[(int)FaultTypes.FT_B] = true;
                        }
                        else
                        {
                            faultedPhases[(int)FaultTypes.FT_A] = true;
                            faultedPhases[(int)FaultTypes.FT_B] = true;
                            faultedPhases[(int)FaultTypes.FT_C] = true;
                            alphas[(int)FaultTypes.FT_A] = 300.0F;
                            alphas[(int)FaultTypes.FT_C] = 300.0F;
                        }
                        break;
                    case FaultTypes.FT_C:
                        if (isEMRelay)
                        {
                            faultedPhases[(int)FaultTypes.FT_C] = true;
                        }
                        else
                        {
                            faultedPhases[(int)FaultTypes.FT_A] = true;
                            faultedPhases[(int)FaultTypes.FT_B] = true;
                            faultedPhases[(int)FaultTypes.FT_C] = true;
                            alphas[(int)FaultTypes.FT_A] = 60.0F;
                            alphas[(int)FaultTypes.FT_B] = 60.0F;
                        }
                        break;
                    case FaultTypes.FT_N:
                        // Neutral is driven on channel A: the vector array holds at most three
                        // channels.
                        faultedPhases[(int)FaultTypes.FT_A] = true;
                        break;
                    case FaultTypes.FT_AB:
                        faultedPhases[(int)FaultTypes.FT_A] = true;
                        faultedPhases[(int)FaultTypes.FT_B] = true;
                        alphas[(int)FaultTypes.FT_B] = 180;
                        break;
                    case FaultTypes.FT_BC:
                        faultedPhases[(int)FaultTypes.FT_B] = true;
                        faultedPhases[(int)FaultTypes.FT_C] = true;
                        alphas[(int)FaultTypes.FT_C] = 300;
                        break;
                    case FaultTypes.FT_CA:
                        faultedPhases[(int)FaultTypes.FT_C] = true;
                        faultedPhases[(int)FaultTypes.FT_A] = true;
                        alphas[(int)FaultTypes.FT_A] = 60;
                        break;
                    case FaultTypes.FT_ABC:
                        faultedPhases[(int)FaultTypes.FT_A] = true;
                        faultedPhases[(int)FaultTypes.FT_B] = true;
                        faultedPhases[(int)FaultTypes.FT_C] = true;
                        break;
                }
            }

            // One vector per relay current channel, up to three, so the fourth entry of each array
            // is never read.
            faultCurrents = new VectorArray(Math.Min(NumRelayCurrents, 3));
            for (int i = 0; i < faultCurrents.Vectors.Count; i++)
            {
                var fc = faultCurrents.Vectors[i];
                var fcPhase = i * 120.0F;

                // Channel B's default of 120° is kept by the Numerical B-phase case, because its
                // alpha stays 0.
                if (alphas[i] != 0.0F) { fcPhase = alphas[i]; }

                if (faultedPhases[i])
                {
                    fc.IsOn = true;
                    fc.Phase = fcPhase;

                    var BothAorCNull = false;

                    // With phase compensation on a Numerical relay, the two non-faulted channels
                    // of a single-phase fault carry half the current. For example, an A fault at
                    // 10 A gives A 10 A at 0° and B and C 5 A at 180°.
                    if (!isEMRelay && UsePhaseComp && NumRelayCurrents >= 3 && !BothAorCNull &&
                        ( 
                          (Ft == FaultTypes.FT_A && i != (int)FaultTypes.FT_A) 
                         || (Ft == FaultTypes.FT_B && i != (int)FaultTypes.FT_B) 
                         || (Ft == FaultTypes.FT_C && i != (int)FaultTypes.FT_C)
                        )
                       )
                    {
                        fc.Amp = fAmp * 0.5F;
                    }
                    else
                    {
                        fc.Amp = fAmp;
                    }
                }
                else
                {
                    fc.IsOn = false;
                    fc.Amp = 0.0F;
                }
            }
            return bSuccess;
        }

        /// <summary>
        /// Builds the vectors and checks them against the driver's limit for faultMs. Either
        /// failure sets the matching status text, gives back an empty VectorArray and returns
        /// false, so callers only clear their row.
        /// </summary>
        private bool CalcAndValidateFaultVectors(FaultTypes Ft, float fAmp,float faultMs,String ftStr, out VectorArray faultCurrents)
        {
            VectorArray newFaultVectors;
            if (CalcFaultVectors(Ft, fAmp, out newFaultVectors) != true)
            {
                App.DispatchInvoke(() =>
                {
                    SetStatusText(String.Format(Properties.Resources.TooFewChannelForFaultTypeFmt, ftStr));
                });
                faultCurrents = new VectorArray(0);
                return false;
            }
            else if (!Driver.ValidateCurrentVectors(newFaultVectors, faultMs))
            {
                App.DispatchInvoke(() =>
                {
                    SetStatusText(Properties.Resources.Status_ErrorTestValuesExceedMaxCurrent);
                });
                faultCurrents = new VectorArray(0);
                return false;
            }
            faultCurrents = newFaultVectors;
            return true;
        }
        /// <summary>
        /// Updates the timing view while a shot runs. During the fault phase each report sets the
        /// result's elapsed time (1530 ms becomes 1.53 s), moves the arrow to that height at the
        /// row's multiple and regrades the result live. Done clears the arrow.
        /// </summary>
        private void Timing_TestExecUIUpdateCallback(DriverShotTestExecutionCallbackInfo e)
        {
            switch (e.State)
            {
                case DriverTestExecutionState.IRIG:
                    AbortButtonText = String.Format(Properties.Resources.Abort_IRIGCountDown_SecondsRemaining_Fmt, e.TimeRemainingOrElapsedMs / 1000);
                    break;
                case DriverTestExecutionState.Prefault:
                    AbortButtonText = String.Format(Properties.Resources.Abort_PrefaultCountdown_MsRemaining_Fmt, e.TimeRemainingOrElapsedMs);
                    break;
                case DriverTestExecutionState.Fault:
                    {
                        AbortButtonText = Properties.Resources.ABORT_Banner_Text;

                        var row = e.CallbackData as ALLERIATimingFTRowData;
                        if (row != null)
                        {
                            App.DispatchInvoke(() =>
                            {
                                row.FtResult.TimeSeconds = (float)(e.TimeRemainingOrElapsedMs / 1000.0D);

                                TimArrow.FromX = row.Setting.Multiple;
                                TimArrow.FromY = 0.0D;
                                TimArrow.ToX = row.Setting.Multiple;
                                TimArrow.ToY = row.FtResult.TimeSeconds;
                                TimArrow.TestPoint = row.FtResult;

                                UpdateTimFTResult(row.Setting, row.FtResult);
                            });
                        }
                        break;
                    }
                case DriverTestExecutionState.Done:
                    {
                        App.DispatchInvoke(() =>
                        {
                            AbortButtonText = Properties.Resources.ABORT_Banner_Text;

                            TimArrow.FromX = 0.0D;
                            TimArrow.FromY = 0.0D;
                            TimArrow.ToX = 0.0D;
                            TimArrow.ToY = 0.0D;
                            TimArrow.TestPoint = null;
                        });
                        break;
                    }
            }
        }
        /// <summary>
        /// One unit of timing work: a setting row, its result row, the fault type, and that fault
        /// type's result inside the row.
        /// </summary>
        public class ALLERIATimingFTRowData
        {
            public ALLERIATimingSettingsRowModel Setting { get; set; }
            public ALLERIATimingResultsRowModel Result { get; set; }
            public FaultTypes FaultType { get; set; }
            public ALLERIATimingResultsRowFaultTypeModel FtResult { get; set; }
        }
        /// <summary>
        /// Observable endpoints of the timing chart arrow, plus the result it points at. Each
        /// setter raises change notification only when the value changes.
        /// </summary>
        public class ALLERIAArrow : ObservableObject
        {
            private double _FromX;
            private double _FromY;
            private double _ToX;
            private double _ToY;
            public double FromX { get { return _FromX; } set { if (SetProperty(ref _FromX, value, nameof(FromX))) { } } }
            public double FromY { get { return _FromY; } set { if (SetProperty(ref _FromY, value, nameof(FromY))) { } } }
            public double ToX { get { return _ToX; } set { if (SetProperty(ref _ToX, value, nameof(ToX))) { } } }
            public double ToY { get { return _ToY; } set { if (SetProperty(ref _ToY, value, nameof(ToY))) { } } }

            private ALLERIATimingResultsRowFaultTypeModel _TestPoint;
            public ALLERIATimingResultsRowFaultTypeModel TestPoint { get { return _TestPoint; } set { if (SetProperty(ref _TestPoint, value, nameof(TestPoint))) { } } }
        }

        /// <summary>
        /// Chooses the TSI rows like Timing_PromptFtToPlayAsync, but lists result rows directly.
        /// Picker items add their own row, and the all item adds every enabled row.
        /// </summary>
        private async Task TSI_PlayAsync()
        {
            if (ALLERIASettings.EnabledFaultTypes.NumFaultTypesEnabled == 0)
            {
                new MessageWindow(Properties.Resources.NoPhasesEnabled, false, true);
            }
            else if (ALLERIASettings.EnabledFaultTypes.NumFaultTypesEnabled == 1)
            {
                //Just play the selected phase
                List<EZITSIResultsPerFaultTypeModel> FTRowsToRun = new List<EZITSIResultsPerFaultTypeModel>();
                foreach (var ftRow in TSIResults.FaultTypeResults)
                {
                    if (ALLERIASettings.EnabledFaultTypes.IsFaultTypeEnabled(ftRow.FaultType))
                    {
                        FTRowsToRun.Add(ftRow);
                    }
                }
                if(FTRowsToRun.Count > 0)
                {
                    await TSI_PlayRowsAsync(FTRowsToRun);
                }
                else
                {
                    new MessageWindow(Properties.Resources.NothingToTest, false, true);
                }
            }
            else
            {
                //Show picker
                var faultTypesToLabelConverter = new FaultTypesToLabelConverter();
                var SelectFtPicker = new Picker()
                {
                    Owner = Application.Current.MainWindow
                };

                var rowsToTest = new List<EZITSIResultsPerFaultTypeModel>();

                foreach (var ftRes in TSIResults.FaultTypeResults)
                {
                    if (ALLERIASettings.EnabledFaultTypes.IsFaultTypeEnabled(ftRes.FaultType))
                    {
                        SelectFtPicker.Items.Add(new PickerItem()
                        {
                            Text = faultTypesToLabelConverter.Convert(new object[] { ftRes.FaultType, App.RTMSCfg.FaultLabelType }, typeof(EnabledFaultTypes), null, System.Globalization.CultureInfo.CurrentCulture).ToString(),
                            RetVal = new Action(() =>
                            {
                                // Each foreach iteration captures its own ftRes, so each item adds
                                // the row it was built for.
                                rowsToTest.Add(ftRes);
                            }
                            )
                        });
                    }
                }
                SelectFtPicker.Items.Add(new PickerItem()
                {
                    Text = Properties.Resources.AllFaultTypes,
                    RetVal = new Action(() =>
                    {
                        foreach (var ftRes in TSIResults.FaultTypeResults)
                        {
                            if (ALLERIASettings.EnabledFaultTypes.IsFaultTypeEnabled(ftRes.FaultType))
                            {
                                rowsToTest.Add(ftRes);
                            }
                        }
                    }
                    )
                });
                if (SelectFtPicker.ShowDialog() == true)
                {
                    ((Action)SelectFtPicker.RetVal).Invoke();
                    if (rowsToTest.Count > 0)
                    {
                        await TSI_PlayRowsAsync(rowsToTest);
                    }
                    else
                    {
                        new MessageWindow(Properties.Resources.NothingToTest, false, true);
                    }
                }

            }
        }
        /// <summary>
        /// Runs every enabled TSI row without a picker, and does nothing when none is enabled.
        /// </summary>
        private async Task TSI_RetestAllAsync()
        {
            List<EZITSIResultsPerFaultTypeModel> FTRowsToRun = new List<EZITSIResultsPerFaultTypeModel>();
            foreach (var ftRow in TSIResults.FaultTypeResults)
            {
                if (ALLERIASettings.EnabledFaultTypes.IsFaultTypeEnabled(ftRow.FaultType))
                {
                    FTRowsToRun.Add(ftRow);
                }
            }
            if (FTRowsToRun.Count > 0)
            {
                await TSI_PlayRowsAsync(FTRowsToRun);
            }
        }
        /// <summary>
        /// Skips TSI rows already at Pass.
        /// </summary>
        private async Task TSI_RetestRemainingAsync()
        {
            List<EZITSIResultsPerFaultTypeModel> FTRowsToRun = new List<EZITSIResultsPerFaultTypeModel>();
            foreach (var ftRow in TSIResults.FaultTypeResults)
            {
                if (ALLERIASettings.EnabledFaultTypes.IsFaultTypeEnabled(ftRow.FaultType)
                    && ftRow.PassFail != PassFailTypes.Pass)
                {
                    FTRowsToRun.Add(ftRow);
                }
            }
            if (FTRowsToRun.Count > 0)
            {
                await TSI_PlayRowsAsync(FTRowsToRun);
            }
        }
        /// <summary>
        /// A manual TSI test driven by the Simulate button. For each row, channel 0 is applied at
        /// 1.5 × pickup until the user reports that the relay operated. A zero-frequency current on
        /// channel 1 then rises until the seal-in is reported picked up, and falls until it is
        /// reported dropped out. Only the dropout press marks the row Trip. Any other ending clears
        /// the row's results.
        /// </summary>
        private async Task TSI_PlayRowsAsync(List<EZITSIResultsPerFaultTypeModel> FTRowsToRun)
        {
            if (TSIVisibility != Visibility.Visible)
            {
                return;
            }

            Driver.ALLERIA_StartTest(ALLERIAViews.TSI.ToString(),null,0 );

            // Sets the current range of channel 2 to 30 A.
            var rangeCurrents = new (int,float)[]{ (2, 30f) };
            // Configures the binary input together with the channel range given in rangeCurrents.
            Driver.Configure(TSISettings.BinaryInput, 3, rangeCurrents);

            await Task.Run(() =>
            {
                int nTestBlocksRun = 0;
                foreach (var ftRow in FTRowsToRun)
                {
                    if (Driver.IsAborted)
                        break;

                    // Before every row after the first, the user must confirm the channel
                    // connection. Declining clears that row and ends the run.
                    if (nTestBlocksRun > 0)
                    {
                        bool bConnectChannelOk = true;

                        App.DispatchInvoke(() =>
                                {
                                    var mw = new MessageWindow(Properties.Resources.TSI_PleaseConnectChannelPrompt, true, false);
                                    if (mw.ShowDialog() == false)
                                    {
                                        ftRow.Init();
                                        bConnectChannelOk = false;
                                    }
                                });
                        if (!bConnectChannelOk)
                            break;
                    }
                    nTestBlocksRun++;

                    Driver.IsSimulateContact = false;

                    bool bTripped = false;
                    // The seal-in level comes from the TSI type, for example 2.0 A for TSI_2A.
                    var sealIn = TSIPickup;

                    App.DispatchInvoke(() =>
                    {
                        ftRow.TripStatus = TripStatusTypes.TestInProgress;
                        // Limits the user left at 0 get defaults from the seal-in level. At 2.0 A
                        // these are PickupMax 2.1, PickupMin 1.2, DropoutMax 0.5 and DropoutMin
                        // 0.2. At 0.2 A they are 0.21, 0.12, 0.05 and 0.02.
                        if (ftRow.PickupMax == 0.0F)
                        {
                            ftRow.PickupMax = sealIn + Math.Abs(0.05F * sealIn);
                        }
                        if (ftRow.PickupMin == 0.0F)
                        {
                            ftRow.PickupMin = sealIn - Math.Abs(0.4F * sealIn);
                        }
                        if (ftRow.DropoutMax == 0.0F)
                        {
                            ftRow.DropoutMax = 0.25F * sealIn;
                        }
                        if (ftRow.DropoutMin == 0.0F)
                        {
                            ftRow.DropoutMin = 0.10F * sealIn;
                        }
                        ftRow.PickupExpectedA = sealIn;
                        ftRow.DropoutExpectedA = TSIDropout;
                    });

                    // Channel 0 carries 1.5 times the relay's Pickup setting, not the seal-in
                    // level. For example, Pickup 5 A gives 7.5 A. Channel 1 is prepared at zero
                    // frequency and zero amplitude and stays off until the seal-in stage.
                    VectorArray faultCurrents = new VectorArray(2);
                    var V0I0In = faultCurrents.Vectors[0];
                    var V1I1In = faultCurrents.Vectors[1];
                    V1I1In.Freq = 0;
                    V1I1In.Amp = 0;


                    V0I0In.Amp = ALLERIASettings.Pickup * 1.5F;//1.5X pickup
                    V0I0In.IsOn = true;
                    // Every ApplyVectors in this method is wrapped between ConcatWriteData(true)
                    // and ConcatWriteData(false). New writes here should keep that pairing.
                    Driver.ConcatWriteData(true);
                    Driver.ApplyVectors(faultCurrents, null);
                    Driver.ConcatWriteData(false);
                    Driver.IsSimulateContact = false;
                    App.DispatchInvoke(() =>
                    {
                        return AbortButtonText = string.Format(Properties.Resources.Abort_Fmt, Properties.Resources.TSI_PressSimulateContactWhenRelayOperates);
                    });
                    // Loops until the user presses Simulate or aborts, checking every 100 ms.
                    while (!Driver.IsAborted && !Driver.IsSimulateContact)
                    {
                        Thread.Sleep(100);
                        Driver.DoGetPresentValues(); //Need to keep getting values or it's not completed, we block. This is intentional.
                    }

                    // Apply At Rated Current And Increment Differential Current Until Seal-In Picks Up
                    if (!Driver.IsAborted)
                    {
                        // Switches the zero-frequency channel on for the seal-in stage and clears
                        // the earlier press, so only a new press ends the rise.
                        V1I1In.IsOn = true;
                        Driver.IsSimulateContact = false;
                        App.DispatchInvoke(() =>
                        {
                            return AbortButtonText = string.Format(Properties.Resources.Abort_Fmt, Properties.Resources.TSI_PressSimulateContactWhenSealInPicksUp);
                        });

                        // Rises from 0.5 to 1.5 times the seal-in level in steps of 1/100 of it,
                        // holding each step for 500 ms. At 2.0 A that is 1.0 A to under 3.0 A in
                        // 0.02 A steps: about 100 steps, or 50 s. The level shown as PickupResultA
                        // is the one being applied when the press arrives.
                        float fDcI = 0.5F * sealIn;
                        float fDcImax = 1.5F * sealIn;

                        var fDiffVrange = 0.4F * sealIn;
                        var fDiffVIincr = fDiffVrange / 40.0F;
                        var fFaultMs = 500;
                        while (fDcI < fDcImax)
                        {
                            App.DispatchInvoke(() =>
                            {
                                return ftRow.PickupResultA = fDcI;
                            });
                            V1I1In.Amp = fDcI;
                            Driver.ConcatWriteData(true);
                            Driver.ApplyVectors(faultCurrents, null);
                            Driver.ConcatWriteData(false);
                            Thread.Sleep(fFaultMs);
                            if (Driver.IsAborted || Driver.IsSimulateContact)
                            {
                                break;
                            }
                            fDcI += fDiffVIincr;
                        }
                        // This only changes the vector array. Channel 0 goes to zero at the next
                        // ApplyVectors, which is the first dropout step.
                        V0I0In.Amp = 0.0F;

                        // After Seal-In Picks Up Decrement Differential Current Until Seal-In Drops Out
                        if (!Driver.IsAborted && Driver.IsSimulateContact)
                        {
                            // Reached only after a press during the rise. The press is cleared,
                            // and the deviation alarm is off for the falling ramp and turned back
                            // on afterwards unless the test was aborted.
                            App.DispatchInvoke(() =>
                            {
                                return AbortButtonText = string.Format(Properties.Resources.Abort_Fmt, Properties.Resources.TSI_PressSimulateContactWhenSealInDropsOut);
                            });
                            Driver.IsSimulateContact = false;
                            Driver.EnableDeviationAlarm(false);
                            // Falls by the same step from the pickup level toward 0, holding 500
                            // ms each, with each level shown as DropoutResultA. A press marks the
                            // row Trip and grades it. Reaching below 0 without a press leaves
                            // bTripped false.
                            while (fDcI >= 0.0F && !Driver.IsAborted)
                            {
                                V1I1In.Amp = fDcI;
                                App.DispatchInvoke(() =>
                                {
                                    return ftRow.DropoutResultA = fDcI;
                                });

                                Driver.ConcatWriteData(true);
                                Driver.ApplyVectors(faultCurrents, null);
                                Driver.ConcatWriteData(false);
                                Thread.Sleep(fFaultMs);
                                if (Driver.IsSimulateContact && !Driver.IsAborted)
                                {
                                    bTripped = true;
                                    App.DispatchInvoke(() =>
                                    {
                                        ftRow.TripStatus = TripStatusTypes.Trip;
                                        ftRow.UpdatePassFail();
                                    });
                                    break;
                                }
                                fDcI -= fDiffVIincr;
                            }
                            if (!Driver.IsAborted)
                            {
                                Driver.AllOff();
                                Driver.EnableDeviationAlarm(true);
                            }
                        }
                        else if (!Driver.IsAborted)
                        {
                            // The seal-in never picked up: switch both channels off.
                            Driver.AllOff();
                        }
                    }
                    // Every path without a dropout press, whether abort, no seal-in pickup, no
                    // dropout or no relay operation, clears the row to not tested with zero
                    // currents. No partial result is kept.
                    if (!bTripped)
                    {
                        App.DispatchInvoke(() =>
                        {
                            ftRow.TripStatus = TripStatusTypes.NotDefinedOrTested;
                            ftRow.PickupResultA = 0;
                            ftRow.DropoutResultA = 0;
                            ftRow.UpdatePassFail();
                        });
                    }
                }

                // Restores the abort banner and closes the TSI test with its overall grade,
                // however the loop ended.
                App.DispatchInvoke(() =>
                {
                    return AbortButtonText = Properties.Resources.ABORT_Banner_Text;
                });
                Driver.ALLERIA_EndTest(ALLERIAViews.TSI.ToString(), GetOverallPassFailForView(ALLERIAViews.TSI));
            });
        }

        /// <summary>
        /// Asks the user to move the leads for the named fault type, through App.DispatchInvoke. It
        /// returns false only when the dialog result is false, so a null result counts as
        /// confirmed.
        /// </summary>
        private bool ShowChangeLeadsForFaultTypeMsgBox (String ftStr)
        {
            bool bOk = true;
            App.DispatchInvoke(() =>
            {
                var mw = new MessageWindow(String.Format(Properties.Resources.ChangeLeadsForFaultTypeFmt, ftStr), true, false);
                if (mw.ShowDialog() == false)
                {
                    bOk = false;
                }
            }
            );
            return bOk;
        }

        /// <summary>
        /// After an RTMS retest, returns to the RTMS home screen and hides this window, unless the
        /// run was aborted.
        /// </summary>
        private void OnEndRetest()
        {
            if (!App.Driver.IsAborted)
            {
                App.Driver.OnRTMSHome();
                ALLERIAController.HideWindow();
            }
        }
        /// <summary>
        /// Entry point for retests requested by RTMS. An empty TestType runs Pickup, Timing, then
        /// Inst and TSI when visible; otherwise the named view runs, parsed with Enum.TryParse,
        /// which also accepts numeric strings. RetestMode "All" reruns everything and
        /// "FailedOrEmpty" only rows not passed. Other modes run nothing and do not leave the
        /// screen. With no fault types enabled, the driver is aborted and the Settings view shown
        /// instead.
        /// </summary>
        public async void HandleRetestFromRTMS(String RetestMode, String TestType)
        {
            if (String.IsNullOrWhiteSpace(RetestMode) && String.IsNullOrWhiteSpace(TestType))
                return;

            if (ALLERIASettings.EnabledFaultTypes.NumFaultTypesEnabled == 0)
            {
                App.Driver.Abort();
                ViewType = ALLERIAViews.Settings;
                new MessageWindow(Properties.Resources.NoPhasesEnabled, false, true);
                return;
            }
            
            if (String.IsNullOrEmpty(TestType))
            {
                List<ALLERIAViews> testViews = new List<ALLERIAViews>();
                testViews.Add(ALLERIAViews.Pickup);
                testViews.Add(ALLERIAViews.Timing);
                if (InstVisibility == Visibility.Visible)
                {
                    testViews.Add(ALLERIAViews.Inst);
                }
                if (TSIVisibility == Visibility.Visible)
                {
                    testViews.Add(ALLERIAViews.TSI);
                }

                var bDoneRetest = false;

                // ViewType is set before each retest, because HandleRetestAll and
                // HandleRetestRemaining choose the runner from it.
                foreach (var tv in testViews)
                {
                    ViewType = tv;
                    switch (RetestMode)
                    {
                        case "All":
                            await HandleRetestAll("");
                            bDoneRetest = true;
                            break;

                        case "FailedOrEmpty":
                            await HandleRetestRemaining("");
                            bDoneRetest = true;
                            break;
                    }
                }

                // Leaves the screen once, after all views have run, and only if a known mode ran.
                if (bDoneRetest)
                {
                    OnEndRetest();
                }
            }
            else
            {
                ALLERIAViews testType;
                if (Enum.TryParse<ALLERIAViews>(TestType, out testType))
                {
                    bool bOkToFindViewAndRetest = true;

                    // A hidden Inst or TSI view is not retested, and the screen stays open.
                    if (testType == ALLERIAViews.Inst && InstVisibility != Visibility.Visible)
                    {
                        bOkToFindViewAndRetest = false;
                    }
                    if (testType == ALLERIAViews.TSI && TSIVisibility != Visibility.Visible)
                    {
                        bOkToFindViewAndRetest = false;
                    }
                    if (bOkToFindViewAndRetest)
                    {

                        ViewType = testType;
                        switch (RetestMode)
                        {
                            case "All":
                                await HandleRetestAll("");
                                OnEndRetest();
                                break;

                            case "FailedOrEmpty":
                                await HandleRetestRemaining("");
                                OnEndRetest();
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets the driver's abort state. The running loops poll IsAborted and stop at their next
        /// check.
        /// </summary>
        private void HandleAbortTest(String b)
        {
            Driver.Abort();
        }
        /// <summary>
        /// Raises the flag that the loops poll as a simulated contact or, in the TSI test, as the
        /// user's step confirmation.
        /// </summary>
        private void HandleSimulateTest(String b)
        {
            Driver.IsSimulateContact = true;
        }
        /// <summary>
        /// Offers current units for the current view, with Kilo only when primary current is
        /// enabled. TSI has no unit target, so no picker appears there. The chosen unit goes to the
        /// settings model of the current view.
        /// </summary>
        private void HandlePickCurrentUnits(String b)
        {
            ElectricalUnits[] availUnits = App.RTMSCfg.IsPrimaryEnabledI
                ? new ElectricalUnits[] { ElectricalUnits.Milli, ElectricalUnits.Base, ElectricalUnits.Kilo, ElectricalUnits.xNom }
                : new ElectricalUnits[] { ElectricalUnits.Milli, ElectricalUnits.Base, ElectricalUnits.xNom };
            Action<ElectricalUnits> setUnits = null;
            switch (ViewType)
            {
                case ALLERIAViews.Settings: setUnits = (x) => { ALLERIASettings.IUnits = x; }; break;
                case ALLERIAViews.Pickup:   setUnits = (x) => { PkpSettings.IUnits = x; }; break;
                case ALLERIAViews.Timing:   setUnits = (x) => { TimSettings.IUnits = x; }; break;
                case ALLERIAViews.Inst:     setUnits = (x) => { InstSettings.IUnits = x; }; break;
            }

            if (availUnits != null && availUnits.Length > 0 && setUnits != null)
            {
                var Picker = new Picker()
                {
                    Owner = Application.Current.MainWindow
                };
                var eu2s = new ElectricalUnitToCurrentStringConverter();
                foreach (var eu in availUnits)
                {
                    Picker.Items.Add(new PickerItem()
                    {
                        Text = eu2s.Convert(eu, typeof(ElectricalUnits), null, System.Globalization.CultureInfo.CurrentCulture).ToString(),
                        RetVal = eu
                    });
                }
                if(Picker.ShowDialog() == true)
                {
                    setUnits((ElectricalUnits)Picker.RetVal);
                } 
            }
        }

        /// <summary>
        /// Time units can be changed only on the Settings view and for the timing results. On the
        /// Timing view the choice goes to ResultTimeUnits.
        /// </summary>
        private void HandlePickTimeUnits(String b)
        {
            TimeUnits[] availUnits = new TimeUnits[] { TimeUnits.Milliseconds, TimeUnits.Seconds, TimeUnits.Cycles };
            Action<TimeUnits> setUnits = null;
            switch (ViewType)
            {
                case ALLERIAViews.Settings: setUnits = (x) => { ALLERIASettings.TimeUnits = x; }; break;
                case ALLERIAViews.Timing:   setUnits = (x) => { TimSettings.ResultTimeUnits = x; }; break;
            }
            if (availUnits != null && availUnits.Length > 0 && setUnits != null)
            {
                var Picker = new Picker()
                {
                    Owner = Application.Current.MainWindow
                };
                var tu2s = new TimeUnitsToStringConverter();
                foreach (var tu in availUnits)
                {
                    Picker.Items.Add(new PickerItem()
                    {
                        Text = tu2s.Convert(tu, typeof(TimeUnits), null, System.Globalization.CultureInfo.CurrentCulture).ToString(),
                        RetVal = tu
                    });
                }
                if (Picker.ShowDialog() == true)
                {
                    setUnits((TimeUnits)Picker.RetVal);
                }
            }
        }

        /// <summary>
        /// Rebuilds CurvePoints from the current settings and the driver. The timing rows are not
        /// refreshed here; callers follow with UpdateAllTimFromCurve.
        /// </summary>
        private void UpdateCurvePoints()
        {
            CurvePointData.UpdateCurvePoints(ALLERIASettings, Driver);
        }
        /// <summary>
        /// Runs the same rebuild as UpdateCurvePoints. The Pickup, Inst and InstDelaySeconds
        /// changes call this one.
        /// </summary>
        private void UpdateCurvePointsWithInst()
        {
            CurvePointData.UpdateCurvePoints(ALLERIASettings, Driver);
        }

        /// <summary>
        /// Lets the user pick from the whole curve library in three columns. The entry's m_Extra
        /// becomes CurveName, and that raises the CurveName change that rebuilds the curve and the
        /// timing rows.
        /// </summary>
        private void ShowCurveListDlg()
        {
            var pickCurveDlg  = new MeggerSpace.ThreeColumnPicker(ALLERIAController.CurveList, null)
            {
                m_Header1 = Properties.Resources.Manufacturer_Folder_ColumnHeader,
                m_Header2 = Properties.Resources.Model_TemplateName_ColumnHeader,
                m_Header3 = Properties.Resources.CurveName
            };
            if (pickCurveDlg.ShowDialog() == true)
            {
                var curveDlgSel = pickCurveDlg.m_Selection;
                if (curveDlgSel != null)
                {
                    ALLERIASettings.CurveName = curveDlgSel.m_Extra;
                }
            }
        }

        /// <summary>
        /// Lists the library curves whose first column matches the nameplate standard ("IEC" for
        /// IEC, "ANSI" for everything else). Two extra items offer the user-defined curve and the
        /// full library dialog. Each item stores an Action that runs after the picker closes with
        /// true.
        /// </summary>
        private void HandleSelectCurve(String b)
        {
            var filterStr = ALLERIASettings.NameplateFormat == NameplateFormats.IEC ? "IEC" : "ANSI";

            var filteredCurves = ALLERIAController.CurveList.Where(x => x.m_Col1 == filterStr);

            var SelectCurvePicker = new Picker()
            {
                Owner = Application.Current.MainWindow
            };
            foreach (var filteredCurve in filteredCurves)
            {
                SelectCurvePicker.Items.Add(new PickerItem()
                {
                    Text = filteredCurve.m_Col3,
                    RetVal = new Action(() => { ALLERIASettings.CurveName = filteredCurve.m_Extra; })
                });
            }
            {
                SelectCurvePicker.Items.Add(new PickerItem()
                {
                    Text = Properties.Resources.UserDefined_CurveName,
                    RetVal = new Action(() => { ALLERIASettings.CurveName = CurveNameConverter.USER_DEFINED_CURVE_NAME; }),
                    TextBrush = Brushes.Red
                });
                SelectCurvePicker.Items.Add(new PickerItem()
                {
                    Text = Properties.Resources.PickFromLibrary,
                    RetVal = new Action(() => { ShowCurveListDlg(); }),
                    TextBrush = Brushes.Red
                });
            }
            if (SelectCurvePicker.ShowDialog() == true)
            {
                ((Action)SelectCurvePicker.RetVal).Invoke();
            }
        }
        /// <summary>
        /// Only IEC and ANSI are offered. Setting the format re-announces EMTSITypeVisibility
        /// through the settings handler.
        /// </summary>
        private void HandleSelectNameplateFormat(String b)
        {
            var SelectFormatPicker = new Picker()
            {
                Owner = Application.Current.MainWindow
            };
            var nfToLabelConv = new NameplateFormatToLabelConverter();
            SelectFormatPicker.Items.Add(new PickerItem()
            {
                Text = nfToLabelConv.Convert(NameplateFormats.IEC, typeof(NameplateFormats), null, System.Globalization.CultureInfo.CurrentCulture).ToString(),
                RetVal = NameplateFormats.IEC
            });
            SelectFormatPicker.Items.Add(new PickerItem()
            {
                Text = nfToLabelConv.Convert(NameplateFormats.ANSI, typeof(NameplateFormats), null, System.Globalization.CultureInfo.CurrentCulture).ToString(),
                RetVal = NameplateFormats.ANSI
            });
            if (SelectFormatPicker.ShowDialog() == true)
            {
                ALLERIASettings.NameplateFormat = (NameplateFormats)SelectFormatPicker.RetVal;
            }
        }
        /// <summary>
        /// IEC nameplates return at once, because the TSI type applies only to ANSI EM relays.
        /// </summary>
        private void HandleSelectEMTSI(String b)
        {
            if (ALLERIASettings.NameplateFormat == NameplateFormats.IEC)
                return;

            var SelectEMTSIPicker = new Picker()
            {
                Owner = Application.Current.MainWindow
            };
            var emToLabelConv = new EMTSIToLabelConverter();
            SelectEMTSIPicker.Items.Add(new PickerItem()
            {
                Text = emToLabelConv.Convert(EMTSITypes.NoTSI, typeof(NameplateFormats), null, System.Globalization.CultureInfo.CurrentCulture).ToString(),
                RetVal = EMTSITypes.NoTSI
            });
            SelectEMTSIPicker.Items.Add(new PickerItem()
            {
                Text = emToLabelConv.Convert(EMTSITypes.TSI_2A, typeof(NameplateFormats), null, System.Globalization.CultureInfo.CurrentCulture).ToString(),
                RetVal = EMTSITypes.TSI_2A
            });
            SelectEMTSIPicker.Items.Add(new PickerItem()
            {
                Text = emToLabelConv.Convert(EMTSITypes.TSI_Point2A, typeof(NameplateFormats), null, System.Globalization.CultureInfo.CurrentCulture).ToString(),
                RetVal = EMTSITypes.TSI_Point2A
            });
            if (SelectEMTSIPicker.ShowDialog() == true)
            {
                ALLERIASettings.EMTSIType = (EMTSITypes)SelectEMTSIPicker.RetVal;
            }
        }
        /// <summary>
        /// Offers each fault type alone, plus the phase-to-ground group (A, B, C), the
        /// phase-to-phase group (AB, BC, CA) and ABC. All eight enabled flags are rewritten, so the
        /// choice replaces the previous selection. For example, "PP" enables exactly AB, BC and CA.
        /// </summary>
        private void HandleSelectTestingPhases(String b)
        {
            var faultTypesToLabelConverter = new FaultTypesToLabelConverter();
            var labelA  = faultTypesToLabelConverter.Convert(new object[] { FaultTypes.FT_A , App.RTMSCfg.FaultLabelType }, typeof(EnabledFaultTypes), null,System.Globalization.CultureInfo.CurrentCulture).ToString();
            var labelB  = faultTypesToLabelConverter.Convert(new object[] { FaultTypes.FT_B , App.RTMSCfg.FaultLabelType }, typeof(EnabledFaultTypes), null,System.Globalization.CultureInfo.CurrentCulture).ToString();
            var labelC  = faultTypesToLabelConverter.Convert(new object[] { FaultTypes.FT_C , App.RTMSCfg.FaultLabelType }, typeof(EnabledFaultTypes), null,System.Globalization.CultureInfo.CurrentCulture).ToString();
            var labelAB = faultTypesToLabelConverter.Convert(new object[] { FaultTypes.FT_AB, App.RTMSCfg.FaultLabelType }, typeof(EnabledFaultTypes), null,System.Globalization.CultureInfo.CurrentCulture).ToString();
            var labelBC = faultTypesToLabelConverter.Convert(new object[] { FaultTypes.FT_BC, App.RTMSCfg.FaultLabelType }, typeof(EnabledFaultTypes), null,System.Globalization.CultureInfo.CurrentCulture).ToString();
            var labelCA = faultTypesToLabelConverter.Convert(new object[] { FaultTypes.FT_CA, App.RTMSCfg.FaultLabelType }, typeof(EnabledFaultTypes), null,System.Globalization.CultureInfo.CurrentCulture).ToString();
            var labelABC = faultTypesToLabelConverter.Convert(new object[] { FaultTypes.FT_ABC, App.RTMSCfg.FaultLabelType }, typeof(EnabledFaultTypes), null,System.Globalization.CultureInfo.CurrentCulture).ToString();
            var labelN  = faultTypesToLabelConverter.Convert(new object[] { FaultTypes.FT_N , App.RTMSCfg.FaultLabelType }, typeof(EnabledFaultTypes), null,System.Globalization.CultureInfo.CurrentCulture).ToString();
            var SelectFtPicker = new Picker()
            {
                Owner = Application.Current.MainWindow
            };
            SelectFtPicker.Items.Add(new PickerItem() { Text = labelA , RetVal = "A" });
            SelectFtPicker.Items.Add(new PickerItem() { Text = labelB , RetVal = "B" });
            SelectFtPicker.Items.Add(new PickerItem() { Text = labelC , RetVal = "C" });
            SelectFtPicker.Items.Add(new PickerItem() { Text = labelN , RetVal = "N" });
            SelectFtPicker.Items.Add(new PickerItem() { Text = labelAB , RetVal = "AB" });
            SelectFtPicker.Items.Add(new PickerItem() { Text = labelBC , RetVal = "BC" });
            SelectFtPicker.Items.Add(new PickerItem() { Text = labelCA , RetVal = "CA" });
            SelectFtPicker.Items.Add(new PickerItem() { Text = String.Format("{0}, {1} & {2}", labelA, labelB, labelC), RetVal = "PG" });
            SelectFtPicker.Items.Add(new PickerItem() { Text = String.Format("{0}, {1} & {2}", labelAB, labelBC, labelCA), RetVal = "PP" });
            SelectFtPicker.Items.Add(new PickerItem() { Text = labelABC , RetVal = "ABC" });
            if (SelectFtPicker.ShowDialog() == true)
            {
                String retVal = SelectFtPicker.RetVal.ToString();
                switch (retVal)
                {
                    case "A" :
                    case "B" :
                    case "C" :
                    case "N" :
                    case "AB":
                    case "BC":
                    case "CA":
                    case "PG":
                    case "PP":
                    case "3P":
                    case "ABC":
                        {
                            ALLERIASettings.EnabledFaultTypes.IsEnabledA = (retVal == "A" || retVal == "PG");
                            ALLERIASettings.EnabledFaultTypes.IsEnabledB = (retVal == "B" || retVal == "PG");
                            ALLERIASettings.EnabledFaultTypes.IsEnabledC = (retVal == "C" || retVal == "PG");
                            ALLERIASettings.EnabledFaultTypes.IsEnabledAB = (retVal == "AB" || retVal == "PP");
                            ALLERIASettings.EnabledFaultTypes.IsEnabledBC = (retVal == "BC" || retVal == "PP");
                            ALLERIASettings.EnabledFaultTypes.IsEnabledCA = (retVal == "CA" || retVal == "PP");
                            ALLERIASettings.EnabledFaultTypes.IsEnabledABC = (retVal == "ABC" || retVal == "3P");
                            ALLERIASettings.EnabledFaultTypes.IsEnabledN = (retVal == "N");
                            break;
                        }
                }
            }
        }
        /// <summary>
        /// Reads a new non-negative pickup tolerance from the keypad, parsed in the current
        /// culture. If any pickup row has a result (PassFail other than Empty), the user is asked
        /// whether to recompute those rows' Min/Max windows. The query runs again in the foreach,
        /// so it sees the rows as they are then.
        /// </summary>
        private void HandleSetPickupPctTolerance(String b)
        {
            var KeypadDlg       = new Keypad();
            KeypadDlg.KeypadValue = NPData.PickupSettings.PctTolerance.ToString();
            KeypadDlg.ValidationRules = new Collection<System.Windows.Controls.ValidationRule>()
                    {
                       new FloatValidationRule(){ Min = 0.00F }
                    };
            if (KeypadDlg.ShowDialog() == true && float.TryParse(KeypadDlg.KeypadValue, out var newPctTolerance))
            {
                NPData.PickupSettings.PctTolerance = newPctTolerance;

                var testedRows = from resRow in PkpResults.FaultTypeResults
                                  where resRow.PassFail != PassFailTypes.Empty
                                  select resRow;
                if (testedRows != null && testedRows.Count() > 0)
                {
                    if (new MessageWindow(Properties.Resources.UpdateResultsFromTolerancesPrompt, true, true).DialogResult == true)
                    {
                        foreach (var res in testedRows)
                        {
                            res.UpdateMinMax(NPData.PickupSettings.PctTolerance);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Setting TolerancePct raises TimSettings_PropertyChanged, which rebuilds every
        /// curve-based timing window. No prompt is needed here.
        /// </summary>
        private void HandleSetTimingPctTolerance(String b)
        {
            var KeypadDlg       = new Keypad();
            KeypadDlg.KeypadValue = NPData.TimingSettings.TolerancePct.ToString();
            KeypadDlg.ValidationRules = new Collection<System.Windows.Controls.ValidationRule>()
                    {
                         new FloatValidationRule(){ Min = 0.00F }
                    };
            if (KeypadDlg.ShowDialog() == true && float.TryParse(KeypadDlg.KeypadValue, out var newPctTolerance))
            {
                NPData.TimingSettings.TolerancePct = newPctTolerance;
            }
        }
        /// <summary>
        /// Same flow for the millisecond tolerance, which UpdateTimMinMax subtracts from the
        /// window's low end and adds to its high end.
        /// </summary>
        private void HandleSetTimingMsTolerance(String b)
        {
            var KeypadDlg       = new Keypad();
            KeypadDlg.KeypadValue = NPData.TimingSettings.ToleranceMs.ToString();
            KeypadDlg.ValidationRules = new Collection<System.Windows.Controls.ValidationRule>()
                    {
                          new FloatValidationRule(){ Min = 0.00F }
                    };
            if (KeypadDlg.ShowDialog() == true && float.TryParse(KeypadDlg.KeypadValue, out var newMsTolerance))
            {
                NPData.TimingSettings.ToleranceMs = newMsTolerance;
            }
        }

        /// <summary>
        /// Same flow as the pickup tolerance, applied to the Inst rows' windows.
        /// </summary>
        private void HandleSetInstPctTolerance(String b)
        {
            var KeypadDlg       = new Keypad();
            KeypadDlg.KeypadValue = NPData.InstSettings.PctTolerance.ToString();
            KeypadDlg.ValidationRules = new Collection<System.Windows.Controls.ValidationRule>()
                    {
                       new FloatValidationRule(){ Min = 0.00F }
                    };
            if (KeypadDlg.ShowDialog() == true && float.TryParse(KeypadDlg.KeypadValue, out var newPctTolerance))
            {
                NPData.InstSettings.PctTolerance = newPctTolerance;

                var testedRows = from resRow in InstResults.FaultTypeResults
                                  where resRow.PassFail != PassFailTypes.Empty
                                  select resRow;
                if (testedRows != null && testedRows.Count() > 0)
                {
                    if (new MessageWindow(Properties.Resources.UpdateResultsFromTolerancesPrompt, true, true).DialogResult == true)
                    {
                        foreach (var res in testedRows)
                        {
                            res.UpdateMinMax(NPData.InstSettings.PctTolerance);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Opens the binary-input editor on the current view's settings object, so edits apply to
        /// that view's later tests. The Settings view opens nothing.
        /// </summary>
        private void HandleBinButton(String b)
        {
            switch (ViewType)
            {
                case ALLERIAViews.Pickup:
                    {
                        LineDiff.Common.BinaryInputView BinInput = new LineDiff.Common.BinaryInputView(PkpSettings.BinaryInput);
                        BinInput.ShowDialog();
                        break;
                    }
                case ALLERIAViews.Timing:
                    {
                        LineDiff.Common.BinaryInputView BinInput = new LineDiff.Common.BinaryInputView(TimSettings.BinaryInput);
                        BinInput.ShowDialog();
                        break;
                    }
                case ALLERIAViews.Inst:
                    {
                        LineDiff.Common.BinaryInputView BinInput = new LineDiff.Common.BinaryInputView(InstSettings.BinaryInput);
                        BinInput.ShowDialog();
                        break;
                    }
                case ALLERIAViews.TSI:
                    {
                        LineDiff.Common.BinaryInputView BinInput = new LineDiff.Common.BinaryInputView(TSISettings.BinaryInput);
                        BinInput.ShowDialog();
                        break;
                    }
            }
        }

        /// <summary>
        /// Report menu: view the RTMS report and hide this window, delete the current view's
        /// results (not offered on Settings), or delete all results. Each delete asks for
        /// confirmation first.
        /// </summary>
        private void HandleReportButton(String b)
        {
            var ReportOptionsMenu = new Picker()
            {
                Owner = Application.Current.MainWindow
            };
            ReportOptionsMenu.Items.Add(new PickerItem()
            {
                Text = Properties.Resources.ViewReport,
                RetVal = new Action(() =>
                        {
                            App.Driver.OnRTMSReport();
                            ALLERIAController.HideWindow();
                        })
            ,
                TextBrush = Brushes.Black
            }
            );
            if (ViewType != ALLERIAViews.Settings)
            {
                ReportOptionsMenu.Items.Add(new PickerItem()
                {
                    Text = Properties.Resources.DeleteActiveResults,
                    RetVal = new Action(() =>
                        {
                            var deleteMsgBox = new MeggerSpace.MessageWindow(Properties.Resources.DeleteAllResults, true, true);
                            // The MessageWindow's DialogResult is read right after it is
                            // constructed, and only a true result deletes anything.
                            if (deleteMsgBox.DialogResult == true)
                            {
                                DeleteResultsForView(ViewType);
                            }
                        })
                }
                );
            }
            ReportOptionsMenu.Items.Add(new PickerItem()
            {
                Text = Properties.Resources.DeleteAllResults,
                RetVal = new Action(() =>
                        {
                            var deleteMsgBox = new MeggerSpace.MessageWindow(Properties.Resources.DeleteAllResults, true, true);
                            if (deleteMsgBox.DialogResult == true)
                            {
                                DeleteAllResults();
                            }
                        })
            }
            );
            if (ReportOptionsMenu.ShowDialog() == true)
            {
                ((Action)ReportOptionsMenu.RetVal).Invoke();
            }
        }

        /// <summary>
        /// Clears the results of one view. Timing clears each row instead of the whole model, so
        /// the result rows and their Guid links to setting rows remain. Settings has nothing to
        /// clear.
        /// </summary>
        private void DeleteResultsForView(ALLERIAViews vwType)
        {
            switch (vwType)
            {
                case ALLERIAViews.Pickup: 
                    PkpResults.Init(); 
                    break;

                case ALLERIAViews.Timing:
                    foreach (var resRows in TimResults.Rows)
                    {
                        resRows.Init();
                    }
                    break;

                case ALLERIAViews.Inst:   
                    InstResults.Init(); 
                    break;

                case ALLERIAViews.TSI:    
                    TSIResults.Init(); 
                    break;
            }
        }
        /// <summary>
        /// Walks every ALLERIAViews value, including Settings, which is a no-op in
        /// DeleteResultsForView.
        /// </summary>
        private void DeleteAllResults()
        {
            foreach (var vwType in Enum.GetValues(typeof(ALLERIAViews)))
            {
                DeleteResultsForView((ALLERIAViews)vwType);
            }
        }

        /// <summary>
        /// Offers the three relay types. The chosen Action sets RelayType, and the settings handler
        /// then re-announces every dependent property and recomputes the curve and the timing rows.
        /// </summary>
        private void HandleSelectRelayType(String b)
        {
            var EMRelayTypesMenu = new Picker()
            {
                Owner = Application.Current.MainWindow
            };
            var emConv = new EMRelayTypeToLabelConverter();
            EMRelayTypesMenu.Items.Add(new PickerItem()
            {
                Text = emConv.Convert(EZIEMRelayTypes.Numerical, typeof(EZIEMRelayTypes), null, System.Globalization.CultureInfo.CurrentCulture).ToString(),
                RetVal = new Action(() =>
                {
                    ALLERIASettings.RelayType = EZIEMRelayTypes.Numerical;
                })
            }
            );
            EMRelayTypesMenu.Items.Add(new PickerItem()
            {
                Text = emConv.Convert(EZIEMRelayTypes.EM, typeof(EZIEMRelayTypes), null, System.Globalization.CultureInfo.CurrentCulture).ToString(),
                RetVal = new Action(() =>
                {
                    ALLERIASettings.RelayType = EZIEMRelayTypes.EM;
                })
            }
            );
            EMRelayTypesMenu.Items.Add(new PickerItem()
            {
                Text = emConv.Convert(EZIEMRelayTypes.EMWithInst, typeof(EZIEMRelayTypes), null, System.Globalization.CultureInfo.CurrentCulture).ToString(),
                RetVal = new Action(() =>
                {
                    ALLERIASettings.RelayType = EZIEMRelayTypes.EMWithInst;
                })
            }
            );
            if (EMRelayTypesMenu.ShowDialog() == true)
            {
                ((Action)EMRelayTypesMenu.RetVal).Invoke();
            }
        }

        /// <summary>
        /// Rebuilds the window of every timing setting row from its current expected time.
        /// </summary>
        private void UpdateAllTimMinMax()
        {
            foreach (var row in TimSettings.Rows)
            {
                UpdateTimMinMax(row);
            }
        }
        /// <summary>
        /// Used only when a curve exists. An expected Trip gets expected × (1 ∓ pct/100) ∓ ms/1000;
        /// for example, 2.0 s with 5 % and 20 ms gives 1.88 s to 2.12 s. An expected NoTrip gets a
        /// zero-width window at the expected time. Without a curve the user's window is left as
        /// entered.
        /// </summary>
        private void UpdateTimMinMax(ALLERIATimingSettingsRowModel set)
        {
            if (CurvePoints.Count > 0)
            {
                if (set.ExpectedTripStatus == TripStatusTypes.Trip)
                {
                    set.MinTimeS = set.ExpectedTimeS * (1.0F - TimSettings.TolerancePct / 100.0F) - (TimSettings.ToleranceMs / 1000.0F);
                    set.MaxTimeS = set.ExpectedTimeS * (1.0F + TimSettings.TolerancePct / 100.0F) + (TimSettings.ToleranceMs / 1000.0F);
                }
                else
                {
                    set.MinTimeS = set.ExpectedTimeS;
                    set.MaxTimeS = set.ExpectedTimeS;
                }
            }
        }

        /// <summary>
        /// Re-derives test current, expected trip, expected time and window for every timing
        /// setting row, then regrades each row that has a result.
        /// </summary>
        public void UpdateAllTimFromCurve()
        {
            foreach (var rows in TimSettings.Rows)
            {
                UpdateTimFromCurve(rows);
            }
        }
        /// <summary>
        /// Derives a row from the curve. Below the first point's multiple it expects NoTrip at the
        /// larger end time plus 5 s. Above the last point it expects Trip at the smaller end time.
        /// Between them it expects Trip at the interpolated time. For example, with points from
        /// (1.5, 30 s) to (20, 0.5 s), Multiple 1.2 expects NoTrip at 35 s, and Multiple 25 expects
        /// Trip at 0.5 s.
        /// </summary>
        private void UpdateTimFromCurve(ALLERIATimingSettingsRowModel set)
        {
            // Assigning TestCurrentA on a hooked row re-enters TimSettingRow_PropertyChanged,
            // which sets Multiple from it again. With Pickup unchanged this gives back the same
            // Multiple.
            set.TestCurrentA = set.Multiple * ALLERIASettings.Pickup;
            if (CurvePoints.Count > 0)
            {
                Point firstPoint = CurvePoints[0];
                Point lastPoint = CurvePoints[CurvePoints.Count - 1];

                if (set.Multiple < firstPoint.X)
                {
                    set.ExpectedTripStatus = TripStatusTypes.NoTrip;
                    set.ExpectedTimeS = (float)Math.Max(firstPoint.Y, lastPoint.Y) + 5.000F;
                }
                else if (set.Multiple > lastPoint.X)
                {
                    set.ExpectedTripStatus = TripStatusTypes.Trip;
                    set.ExpectedTimeS = (float)Math.Min(firstPoint.Y, lastPoint.Y);
                }
                else
                {
                    set.ExpectedTripStatus = TripStatusTypes.Trip;
                    set.ExpectedTimeS = (float)MathExtensions.InterpolateYFromCurve(set.Multiple, CurvePoints, MathExtensions.InterpolateKnownEqualMode.ReturnMin);
                }

                UpdateTimMinMax(set);
            }
            else
            {
                UpdateTimMinMax(set);
            }
            // Regrading each fault type sets its PassFail, and that raises
            // TimResFt_PropertyChanged, which refreshes the row's overall grade.
            var res = GetTimResultRowForSetting(set);
            if (res != null)
            {
                UpdateTimFTResults(set, res);
            }
        }

        /// <summary>
        /// Result and setting rows are linked only by Guid. These lookups return the first match,
        /// or null when there is none.
        /// </summary>
        public ALLERIATimingResultsRowModel GetTimResultRowForSetting(ALLERIATimingSettingsRowModel set)
        {
            return TimResults.Rows.Where(res => res.SettingGuid == set.Guid).FirstOrDefault();
        }
        public ALLERIATimingSettingsRowModel GetTimSettingRowForResult(ALLERIATimingResultsRowModel res)
        {
            return TimSettings.Rows.Where(set => set.Guid == res.SettingGuid).FirstOrDefault();
        }

        /// <summary>
        /// Regrades every fault type of the row's result and then its overall grade. A setting row
        /// without a result row is skipped.
        /// </summary>
        private void UpdateTimFTResults(ALLERIATimingSettingsRowModel set)
        {
            var res = GetTimResultRowForSetting(set);
            if (res != null)
            {
                UpdateTimFTResults(set, res);
                UpdateTimOverallPassFail(res);
            }
        }
        /// <summary>
        /// Regrades each fault-type result of the result row against the same setting row.
        /// </summary>
        private void UpdateTimFTResults(ALLERIATimingSettingsRowModel set, ALLERIATimingResultsRowModel res)
        {
            res.ForeachFtResult((x, ft) =>
            {
                UpdateTimFTResult(set, x);
            });
        }

        /// <summary>
        /// Builds a temporary ShotPointModel from the setting's expected trip, time and window and
        /// the result's trip state and time. It uses that model's pass/fail and error rules, then
        /// copies PassFail and ErrorPct (double to float) back to the result.
        /// </summary>
        private void UpdateTimFTResult(ALLERIATimingSettingsRowModel set, ALLERIATimingResultsRowFaultTypeModel ftRes)
        {
            ShotPointModel ftResSpTemp = new ShotPointModel()
            {
                ExpectedResult = set.ExpectedTripStatus,
                ActualResult = ftRes.TripStatus,
                ExpectedSeconds = set.ExpectedTimeS,
                ActualSeconds = ftRes.TimeSeconds,
                MaxSeconds = set.MaxTimeS,
                MinSeconds = set.MinTimeS,
            };
            ftResSpTemp.UpdatePassFail();
            ftResSpTemp.UpdateErrorPct();
            ftRes.PassFail = ftResSpTemp.PassFail;
            ftRes.ErrorPct = (float)ftResSpTemp.ErrorPct;
        }

        /// <summary>
        /// Refreshes the overall grade of every timing result row, for example after the set of
        /// enabled fault types changes.
        /// </summary>
        private void UpdateAllTimOverallPassFail()
        {
            foreach (var res in TimResults.Rows)
            {
                UpdateTimOverallPassFail(res);
            }
        }
        /// <summary>
        /// Combines the enabled fault types' grades. Any Fail gives Fail. Any Incomplete, or Pass
        /// together with Empty, gives Incomplete. Pass alone gives Pass. Anything else, including
        /// all Empty or nothing enabled, gives Empty. For example, A Pass and B Empty give
        /// Incomplete.
        /// </summary>
        private void UpdateTimOverallPassFail(ALLERIATimingResultsRowModel res)
        {
            bool bHasEmpty = false;
            bool bHasFail = false;
            bool bHasPass = false;
            bool bHasIncmplt = false;

            foreach (FaultTypes ft in Enum.GetValues(typeof(FaultTypes)))
            {
                if (ALLERIASettings.EnabledFaultTypes.IsFaultTypeEnabled(ft))
                {
                    var ftRes = res.GetFtResult(ft);
                    if (ftRes != null)
                    {
                        switch (ftRes.PassFail)
                        {
                            case PassFailTypes.Fail: bHasFail = true; break;
                            case PassFailTypes.Pass: bHasPass = true; break;
                            case PassFailTypes.Empty: bHasEmpty = true; break;
                            case PassFailTypes.Incomplete: bHasIncmplt = true; break;
                        }
                    }
                }
            }
            var passFail = PassFailTypes.Empty;
            if (bHasFail)
            {
                passFail = PassFailTypes.Fail;
            }
            else if ((bHasPass & bHasEmpty) | bHasIncmplt)
            {
                passFail = PassFailTypes.Incomplete;
            }
            else if (bHasPass)
            {
                passFail = PassFailTypes.Pass;
            }
            res.OverAllPassFail = passFail;
        }

        /// <summary>
        /// Adds a timing test point from a chart click. X is the multiple, rounded to 2 decimals
        /// (2.3462 becomes 2.35), and the current is X × Pickup, rounded to 3 decimals. Without a
        /// curve the clicked Y becomes an expected Trip time, and its window is built here because
        /// UpdateTimMinMax skips rows while there is no curve.
        /// </summary>
        private void HandleAddTimingTestPoint(Point newPoint)
        {
            ALLERIATimingSettingsRowModel newTestPointSetRow = new ALLERIATimingSettingsRowModel()
            {
                Multiple = (float)Math.Round((decimal)newPoint.X, 2),
                TestCurrentA = (float)Math.Round((decimal)(newPoint.X * ALLERIASettings.Pickup), 3)
            };
            ALLERIATimingResultsRowModel newResRow = new ALLERIATimingResultsRowModel()
            {
                SettingGuid = newTestPointSetRow.Guid,
            };
            if (CurvePoints.Count == 0)
            {
                newTestPointSetRow.ExpectedTripStatus = TripStatusTypes.Trip;
                newTestPointSetRow.ExpectedTimeS = (float)newPoint.Y;
                newTestPointSetRow.MinTimeS = newTestPointSetRow.ExpectedTimeS * (1.0F - TimSettings.TolerancePct / 100.0F) - (TimSettings.ToleranceMs / 1000.0F);
                newTestPointSetRow.MaxTimeS = newTestPointSetRow.ExpectedTimeS * (1.0F + TimSettings.TolerancePct / 100.0F) + (TimSettings.ToleranceMs / 1000.0F);
            }

            // The setting row must be added first. Its collection handler derives the row before
            // the result row arrives, and the result row's handler then grades against it.
            TimSettings.Rows.Add(newTestPointSetRow);
            TimResults.Rows.Add(newResRow);
        }
        /// <summary>
        /// Row menu: run this row, run it and all later rows, remove this point, remove all points,
        /// clear this row's results, or clear all timing results. The run items are async lambdas
        /// stored as Action, so Invoke returns at their first await while the test carries on.
        /// </summary>
        private void HandleSelectEditTimingRow(ALLERIATimingSettingsRowModel row)
        {
            var EditTimRowPicker = new Picker()
            {
                Owner = Application.Current.MainWindow
            };
            EditTimRowPicker.Items.Add(new PickerItem()
            {
                Text = Properties.Resources.Run,
                RetVal = new Action(async () => { await HandlePlayRowTestAsync(row); }),
                TextBrush = Brushes.Black
            });
            EditTimRowPicker.Items.Add(new PickerItem()
            {
                Text = Properties.Resources.RunAllRemainingTests,
                RetVal = new Action(async () => { await Timing_PlayRemainingRowsAsync(row); }),
                TextBrush = Brushes.Black
            });
            EditTimRowPicker.Items.Add(new PickerItem()
            {
                Text = Properties.Resources.RemoveTestPoint,
                RetVal = new Action(() =>
                { 
                    // A point is removed only when its result row exists, and both rows are
                    // removed together, so no orphan rows remain in either collection.
                    var resRow = GetTimResultRowForSetting(row);
                    if (resRow != null)
                    {
                        if (new MessageWindow(Properties.Resources.YesDeleteThisTestPoint, true, true).DialogResult == true)
                        {
                            TimSettings.Rows.Remove(row);
                            TimResults.Rows.Remove(resRow);
                        }
                    }
                }
                ),
                TextBrush = Brushes.Red
            });
            EditTimRowPicker.Items.Add(new PickerItem()
            {
                Text = Properties.Resources.RemoveAllTestPoints,
                RetVal = new Action(() => 
                {
                    if (new MessageWindow(Properties.Resources.YesDeleteAllTestPoints, true, true).DialogResult == true)
                    {
                        // Clearing both collections together keeps settings and results matched.
                        TimSettings.Rows.Clear();
                        TimResults.Rows.Clear();
                    }
                }),
                TextBrush = Brushes.Red
            });
            EditTimRowPicker.Items.Add(new PickerItem()
            {
                Text = Properties.Resources.DeleteRowOfResults,
                RetVal = new Action(() =>
                { 
                    // Clears only this row's results. The test point and its settings remain.
                    var resRow = GetTimResultRowForSetting(row);
                    if (resRow != null)
                    {
                        if (new MessageWindow(Properties.Resources.DeleteThisRowOfResults, true, true).DialogResult == true)
                        {
                            resRow.Init();
                        }
                    }
                }
                ),
                TextBrush = Brushes.Red
            });
            EditTimRowPicker.Items.Add(new PickerItem()
            {
                Text = Properties.Resources.DeleteAllResults,
                RetVal = new Action(() =>
                { 
                    if (new MessageWindow(Properties.Resources.DeleteAllResults, true, true).DialogResult == true)
                    {
                        foreach (var resRow in TimResults.Rows)
                        {
                            resRow.Init();
                        }
                    }
                }
                ),
                TextBrush = Brushes.Red
            });
            if (EditTimRowPicker.ShowDialog() == true)
            {
                ((Action)EditTimRowPicker.RetVal).Invoke();
            }
        }

        /// <summary>
        /// Asks the script handler for the text for the given key and passes it to the driver under
        /// the current view's name. The text is shown as status only when the driver accepts it. An
        /// empty script does nothing.
        /// </summary>
        public void AddToScript (String AddToScriptCmdKey)
        {
            String script = RTMSScriptHandler.GetAddToScript(AddToScriptCmdKey);
            if (String.IsNullOrEmpty(script))
                return;

            if (App.Driver.ALLERIA_AddToScript(ViewType.ToString(),script))
            {
                SetStatusText(script);
            }
        }

        /// <summary>
        /// Sends a scripted settings command to the shared script handler and returns its result.
        /// </summary>
        public bool SetSetting(String Cmd, String Arg1, String Arg2, String Arg3, String Arg4, String Arg5)
        {
            return RTMSScriptHandler.SetSetting(Cmd, Arg1, Arg2, Arg3, Arg4, Arg5);
        }

        /// <summary>
        /// Settings, Pickup and Timing are always enabled. Inst and TSI follow their visibility,
        /// and any other value is disabled.
        /// </summary>
        public bool IsViewEnabled(ALLERIAViews vt)
        {
            bool bEnabled = true;
            switch(vt)
            {
                case ALLERIAViews.Settings:
                    bEnabled = true; 
                    break;
                case ALLERIAViews.Pickup:
                    bEnabled = true;
                    break;
                case ALLERIAViews.Timing:
                    bEnabled = true;
                    break;
                case ALLERIAViews.Inst:
                    bEnabled = (InstVisibility == Visibility.Visible);
                    break;
                case ALLERIAViews.TSI:
                    bEnabled = TSIVisibility == Visibility.Visible;
                    break;
                default:
                    bEnabled = false;
                    break;
            }
            return bEnabled;
        }

        /// <summary>
        /// Grades the given view from the controller's current data, using the static overload.
        /// </summary>
        public PassFailTypes GetOverallPassFailForView(ALLERIAViews vt)
        {
            return GetOverallPassFailForView(ALLERIAController.NPData, ALLERIAController.ResultData,vt);
        }

        /// <summary>
        /// Passes the grades of the enabled pickup rows to OverallPassFailConverter and returns its
        /// combined result.
        /// </summary>
        public static PassFailTypes GetOverallPassFail_Pickup(ALLERIASettingsModel EZISM, ALLERIAPickupResultsModel RM)
        {
            var converter = new OverallPassFailConverter();
            var pfList = new List<object> { };
            foreach (var ftRes in RM.FaultTypeResults)
            {
                if (EZISM.EnabledFaultTypes.IsFaultTypeEnabled(ftRes.FaultType))
                {
                    pfList.Add(ftRes.PassFail);
                }
            }
            return (PassFailTypes)converter.Convert(pfList.ToArray(), typeof(PassFailTypes), null, System.Globalization.CultureInfo.CurrentCulture);
        }
        /// <summary>
        /// Gathers one grade per enabled fault type per timing row. For example, two enabled types
        /// and three rows give six grades for the converter.
        /// </summary>
        public static PassFailTypes GetOverallPassFail_Timing(ALLERIASettingsModel EZISM, ALLERIATimingResultsModel RM)
        {
            var converter = new OverallPassFailConverter();
            var pfList = new List<object> { };
            EZISM.EnabledFaultTypes.ForeachEnabledFt((ft) =>
            {
                foreach (var row in RM.Rows)
                {
                    var ftRes = row.GetFtResult(ft);
                    pfList.Add(ftRes.PassFail);
                }
            });
            return (PassFailTypes)converter.Convert(pfList.ToArray(), typeof(PassFailTypes), null, System.Globalization.CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Same collection as for pickup, over the Inst rows.
        /// </summary>
        public static PassFailTypes GetOverallPassFail_Inst(ALLERIASettingsModel EZISM, ALLERIAInstResultsModel RM)
        {
            var converter = new OverallPassFailConverter();
            var pfList = new List<object> { };
            foreach (var ftRes in RM.FaultTypeResults)
            {
                if (EZISM.EnabledFaultTypes.IsFaultTypeEnabled(ftRes.FaultType))
                {
                    pfList.Add(ftRes.PassFail);
                }
            }
            return (PassFailTypes)converter.Convert(pfList.ToArray(), typeof(PassFailTypes), null, System.Globalization.CultureInfo.CurrentCulture);
        }
        /// <summary>
        /// Same collection as for pickup, over the TSI rows.
        /// </summary>
        public static PassFailTypes GetOverallPassFail_TSI(ALLERIASettingsModel EZISM, EZITSIResultsModel RM)
        {
            var converter = new OverallPassFailConverter();
            var pfList = new List<object> { };
            foreach (var ftRes in RM.FaultTypeResults)
            {
                if (EZISM.EnabledFaultTypes.IsFaultTypeEnabled(ftRes.FaultType))
                {
                    pfList.Add(ftRes.PassFail);
                }
            }
            return (PassFailTypes)converter.Convert(pfList.ToArray(), typeof(PassFailTypes), null, System.Globalization.CultureInfo.CurrentCulture);
        }
        /// <summary>
        /// Settings always grades as Pass. Unknown view values grade as Empty.
        /// </summary>
        public static PassFailTypes GetOverallPassFailForView(EZINPDataModel npData, ALLERIAResultDataModel resData, ALLERIAViews vt)
        {
            PassFailTypes ret = PassFailTypes.Empty;
            switch(vt)
            {
                case ALLERIAViews.Settings:
                    ret = PassFailTypes.Pass;
                    break;
                case ALLERIAViews.Pickup:
                    ret = GetOverallPassFail_Pickup(npData.ALLERIASettings, resData.PickupResults);
                    break;
                case ALLERIAViews.Timing:
                    ret = GetOverallPassFail_Timing(npData.ALLERIASettings, resData.TimingResults);
                    break;
                case ALLERIAViews.Inst:
                    ret = GetOverallPassFail_Inst(npData.ALLERIASettings, resData.InstResults);
                    break;
                case ALLERIAViews.TSI:
                    ret = GetOverallPassFail_TSI(npData.ALLERIASettings, resData.TSIResults);
                    break;
                default:
                    ret = PassFailTypes.Empty;
                    break;
            }
            return ret;
        }

        /// <summary>
        /// These names are parsed from RTMS retest requests, and their ToString text names the test
        /// in StartTest, EndTest and AddToScript. Renaming a value changes what the driver
        /// receives.
        /// </summary>
        public enum ALLERIAViews
        {
            Settings,
            Pickup,
            Timing,
            Inst,
            TSI
        }
    }
}
