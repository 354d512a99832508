namespace RtmsApp.Driver
{
    using MeggerSpace;
    using RtmsApp.Settings;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Threading;
    /// <summary>
    /// Delegate for handling ramp calculation callbacks.
    /// </summary>
    public delegate void RampCalcCallback(DriverRampTestIncrementCallbackInfo e);

    /// <summary>
    /// Delegate for handling UI update callbacks.
    /// </summary>
    public delegate void UIUpdateCallback(DriverShotTestExecutionCallbackInfo e);

    /// <summary>
    /// Represents the various states of a ramp test execution.
    /// </summary>
    public enum DriverRampTestExecutionState
    {
        /// <summary>
        /// The test is at the starting stage.
        /// </summary>
        Start,

        /// <summary>
        /// The test is to increment the scale of the fault vectors.
        /// </summary>
        Increment
    }

    /// <summary>
    /// Represents the execution state of a driver test.
    /// </summary>
    public enum DriverTestExecutionState
    {
        /// <summary>
        /// Stages progress in this order during a shot test: NotStarted, optional IRIG wait,
        /// Prefault, Fault, then Done.
        /// </summary>
        NotStarted,
        IRIG,
        Prefault,
        Fault,
        Done,
    }


    /// <summary>
    /// Interface for the Driver class, providing communication with the test set, and methods to send settings and signal relay elements.
    /// </summary>
    public interface IDriver : INotifyPropertyChanged
    {

        #region <<---  Miscellaneous  --->>

        /// <summary>
        /// True if Driver is alive and active, false otherwise
        /// </summary>
        bool IsAlive { get; }

        /// <summary>
        /// Close driver
        /// </summary>
        void Close();

        /// <summary>
        /// Log Message
        /// </summary>
        /// <param name="Msg"></param>
        void LogMsg(string Msg);

        /// <summary>
        /// Gets and sets IsAborted
        /// </summary>
        bool IsAborted { get; set; }

        /// <summary>
        /// Abort Driver State
        /// </summary>
        void Abort();

        /// <summary>
        /// Gets or sets value of IsTestRunning,
        /// Set to false when cmd completes, or when
        /// contact closure occurs
        /// </summary>
        bool IsTestRunning { get; set; }

        /// <summary>
        /// When true, a contact closure is treated as having happened without the test set
        /// reporting one.
        /// </summary>
        bool IsSimulateContact { get; set; }
        #endregion Miscellaneous

        #region <<---  Test Sending Interface  --->>

        /// <summary>
        /// When bExecute is false, vectors are staged but no execute command is sent, so several
        /// stages can be queued first.
        /// </summary>
        void ApplyVectorsEx(bool bExecute);

        /// <summary>
        /// Applies mentioned vectors
        /// </summary>
        /// <param name="CurrentVectors">Current expected to be applied, if any</param>
        /// <param name="VoltageVectors">Voltages expected to be applied, if any</param>
        /// <param name="bPhaseReset">Resets Phase</param>
        /// <param name="PrefaultMs">Prefault Time</param>
        /// <param name="fPrefaultCurrent">Prefault Current</param>
        /// <param name="fPrefaultVoltage">Prefault Voltage</param>
        void ApplyVectors(VectorArray CurrentVectors, VectorArray VoltageVectors, bool bPhaseReset = false, int PrefaultMs = 0, float fPrefaultCurrent = 0f, float fPrefaultVoltage = 0f);

        /// <summary>
        /// Apply Fault with preconfigured parameters.
        /// </summary>
        /// <param name="PrefaultCurrentVectors">Prefault current if any.</param>
        /// <param name="PrefaultVoltageVectors">Prefault Voltage in any.</param>
        /// <param name="FaultCurrentVectors">Fault Current.</param>
        /// <param name="FaultVoltageVectors">Fault Voltage.</param>
        /// <param name="FaultMs">Fault Time.</param>
        /// <param name="PrefaultMs">Prefault Time.</param>
        /// <returns><see langword="true" /> if successful; otherwise, <see langword="false" />.</returns>
        bool ApplyVectorsAndCheckPointsForClosure(VectorArray PrefaultCurrentVectors, VectorArray PrefaultVoltageVectors, VectorArray FaultCurrentVectors, VectorArray FaultVoltageVectors, float FaultMs, float PrefaultMs);

        /// <summary>
        /// Start Timer On Apply.
        /// </summary>
        /// <param name="StartTimer"> Timer to Start.</param>
        void StartTimerOnApply(bool StartTimer);

        /// <summary>
        /// Stop Timer On Apply.
        /// </summary>
        /// <param name="StopTimer"> Timer to Stop.</param>
        void StopTimerOnApply(bool StopTimer);

        /// <summary>
        /// Gets Interval time for a Test.
        /// </summary>
        /// <returns>Time in Seconds.</returns>
        float GetTimeSeconds();

        /// <summary>
        /// Gets current state of Monitor.
        /// </summary>
        /// <returns>True if the monitor is closed, False if it is open.</returns>
        bool QuickGetMonitor();

        /// <summary>
        /// Reads the present values.
        /// </summary>
        void DoGetPresentValues();

        /// <summary>
        /// Gets state of UseQueuedTimerReset.
        /// </summary>
        /// <returns>True or False</returns>
        bool GetUseQueuedTimerReset();

        /// <summary>
        /// Setter for UseQueuedTimerReset.
        /// </summary>
        /// <param name="bUseQueuedTimerReset">States True for Enabling UseQueuedTimerReset, False for Disabling.</param>
        void SetUseQueuedTimerReset(bool bUseQueuedTimerReset);

        /// <summary>
        /// Resets Timer.
        /// </summary>
        void ResetTimer();

        #endregion Test Sending Interface



        /// <summary>
        /// Send Phase Reset if any.
        /// </summary>
        void SendPhaseReset();

        /// <summary>
        /// Configures Monitor with User-defined settings.
        /// </summary>
        /// <param name="InputPost">Input Post.</param>
        /// <param name="bVoltageMode">States if voltage or current monitoring needs to be done.</param>
        /// <param name="bNormClosed">Normally Closed or Open.</param>
        /// <param name="bHornEnabled">Is HornEnabled.</param>
        /// <param name="bLatched">Is Latched.</param>
        /// <param name="VoltageThreshold">Voltage Threshold.</param>
        /// <param name="Debounce">Debounce Time.</param>
        void ConfigureMonitor(int InputPost, bool bVoltageMode, bool bNormClosed, bool bHornEnabled, bool bLatched, int VoltageThreshold, int Debounce);

        /// <summary>
        /// Configures Monitor with User settings.
        /// </summary>
        /// <param name="BinarySettings">Contains User Settings for a particular Test.</param>
        void ConfigureMonitor(BinaryInputSettingsModel BinarySettings);
        
        /// <summary>
        /// Configures the test set.
        /// </summary>
        /// <param name="NumRequestedCurrents">NumRequestedCurrents.</param>
        void Configure(int NumRequestedCurrents);

        /// <summary>
        /// Configures the test set with input parameters.
        /// </summary>
        /// <param name="BinarySettings">Contains Input Parameters to configure RTMS.</param>
        /// <param name="NumRequestedCurrents">Number of Currents to be requested.</param>
        /// <param name="rangeCurrents">Currents to Configure Current Range Setting</param>
        void Configure(BinaryInputSettingsModel BinarySettings, int NumRequestedCurrents, (int ChanNdx, float Current)[] rangeCurrents = null);

        /// <summary>
        /// Gets number of currents requested while configuration.
        /// </summary>
        /// <returns>Number of currents requested.</returns>
        int GetNumCurrents();

        /// <summary>
        /// Gets number of voltages requested while configuration.
        /// </summary>
        /// <returns>Number of voltages requested.</returns>
        int GetNumVoltages();

        /// <summary>
        /// Sets AllOff settings to the test set.
        /// </summary>
        void AllOff();


        /// <summary>
        /// Sends AllOff settings to the test set with IRIG.
        /// </summary>
        void AllOffWithIRIG();

        /// <summary>
        /// States if the Present <see cref="VectorArray"/> Queue has any more <see cref="VectorArray"/> to be executed.
        /// </summary>
        /// <returns>
        /// Returns true if the there are no more <see cref="VectorArray"/>; otherwise, false.
        /// </returns>
        bool IsVectorQueueEmpty();

        /// <summary>
        /// Gets the current IRIG countdown in milliseconds.
        /// </summary>
        /// <value>
        /// Remaining IRIG time in milliseconds; negative (the time since) once IRIG has started, 0 if not set.
        /// </value>
        int IrigMsRemaining { get; }

        /// <summary>
        /// Pushes IRIG state when IRIG is enabled
        /// </summary>
        bool PushIrigIfEnabled();

        /// <summary>
        /// Concatenates write data.
        /// </summary>
        /// <param name="bFlag">Set the flag to concatenate write data.</param>
        void ConcatWriteData(bool bFlag);

        /// <summary>
        /// Pushes a wait state for a specified number of milliseconds.
        /// </summary>
        /// <param name="WaitMs">Number of milliseconds to wait before executing the next action.</param>
        void PushWaitMs(int WaitMs);

        /// <summary>
        /// Pushes a wait state until next execution until contact closure or timeout after a certain time period is reached.
        /// </summary>
        /// <param name="WaitMs">Wait time in milliseconds.</param>
        void PushWaitContact(int WaitMs);

        /// <summary>
        /// Initializes current vector.
        /// </summary>
        /// <param name="CurrentVectors">Current Vector to be initialized.</param>
        void InitCurrentVectors(VectorArray CurrentVectors);

        /// <summary>
        ///  Initializes present voltage vector.
        /// </summary>
        /// <param name="VoltageVectors">Voltage Vector to be initialized.</param>
        void InitVoltageVectors(VectorArray VoltageVectors);

        /// <summary>
        /// Sends the current request containing all prepared ApplyOut tags.
        /// </summary>
        void SendExecuteCommand();

        /// <summary>
        /// Gets the Maximum Apply Time for the <see cref="VectorArray"/> sent with Current Settings.
        /// </summary>
        /// <param name="CurrentVectors">Current <see cref="VectorArray"/> to be validated.</param>
        /// <param name="RequestedApplyTimeMs">Maximum duration (in milliseconds) for current application before auto-off.</param>
        /// <returns>Maximum allowable apply-on time for the supplied vectors, in milliseconds.</returns>
        int GetMaxApplyTimeForCurrents(VectorArray CurrentVectors, int RequestedApplyTimeMs);

        /// <summary>
        /// Validates if the Current Vectors is in permissible range.
        /// </summary>
        /// <param name="CurrentVectors">Current <see cref="VectorArray"/> to be validated.</param>
        /// <param name="fApplyTimeMs">Time in Milliseconds to ApplyOut Current.</param>
        /// <returns>True if the Current is permissible, False if not.</returns>
        bool ValidateCurrentVectors(VectorArray CurrentVectors, float fApplyTimeMs = 0);

        
        /// <summary>
        /// Validates if the Voltage Vectors is in permissible range.
        /// </summary>
        /// <param name="VoltageVectors">Voltage <see cref="VectorArray"/> to be validated.</param>
        /// <returns>True if the Voltage is permissible, False if not.</returns>
        bool ValidateVoltageVectors(VectorArray VoltageVectors);

        /// <summary>
        /// Checks if variable voltage threshold pickup/dropout is enabled on the test set.
        /// </summary>
        /// <param name="BinNum">Binary Input Number to check.</param>
        /// <returns>True if the variable voltage threshold is enabled, False if not.</returns>
        bool IsVariableVoltageThresholdEnabled(int BinNum);

        /// <summary>
        /// Enable the Open Circuit Alarm to calculate if there is any open circuit alarm.
        /// </summary>
        /// <param name="bEnable">Open Circuit Alarm to be enabled or not.</param>
        void EnableOpenCircuitAlarm(bool bEnable);

        /// <summary>
        /// Enable the Deviation Circuit Alarm to calculate if there is any deviation in Current.
        /// </summary>
        /// <param name="bEnable">Deviation Alarm to be enabled or not.</param>
        void EnableDeviationAlarm(bool bEnable);

        /// <summary>
        /// Checks if RTMS has Battery Simulator available.
        /// </summary>
        bool HasBatterySimulator { get; }

        /// <summary>
        /// Gets and sets Battery Voltage in volts.
        /// </summary>
        int BatteryVoltage { get; set; }

        /// <summary>
        /// Gets and sets Battery state.
        /// </summary>
        bool BatteryOn { get; set; }

        /// <summary>
        /// Sets Battery state and voltage if Battery Simulator is supported.
        /// </summary>
        /// <param name="bFlag">Battery state.</param>
        /// <param name="Voltage">Battery Voltage in Volts.</param>
        void TurnBatSimOn(bool bFlag, int Voltage);

        /// <summary>
        /// Displays RTMS Configuration Window.
        /// </summary>
        void OnRTMSConfig();

        /// <summary>
        /// Displays RTMS Home Window.
        /// </summary>
        void OnRTMSHome();

        /// <summary>
        /// Performs a single report on Phases and Channels.
        /// </summary>
        void OnRTMSReport();

        /// <summary>
        /// Updates global values from RTMS.
        /// </summary>
        void UpdateGlobalsFromRTMS();

        /// <summary>
        /// Handles the event when the Line Diff window is hidden.
        /// </summary>
        void LineDiff_OnHideWindow();

        /// <summary>
        /// Loads Line Diff data from specified XML strings.
        /// </summary>
        /// <param name="InstanceID">Instance ID to target the correct Line Diff window.</param>
        /// <param name="NPData">Name Plate settings XML string to load.</param>
        /// <param name="ResultsData">Results data XML string to load.</param>
        void LineDiff_LoadData(string InstanceID, string NPData, string ResultsData);

        /// <summary>
        /// Saves Line Diff data for a specific test type and result, along with a test name.
        /// </summary>
        /// <param name="TestType">The type of Line Diff test to be saved.</param>
        /// <param name="TestPassFail">The pass/fail result of the test.</param>
        /// <param name="TestName">The name to be associated with the saved test data.</param>
        void LineDiff_SaveData(string TestType, PassFailTypes TestPassFail, string TestName);

        /// <summary>
        /// Adds a specific script to the test sequence for a given Line Diff test type.
        /// </summary>
        /// <param name="TestType">The type of Line Diff test to which the script will be added.</param>
        /// <param name="ScriptToAdd">The script to add to the test sequence.</param>
        /// <returns>
        /// Returns true if the script was successfully added; otherwise, false.
        /// </returns>
        bool LineDiff_AddToScript(string TestType, string ScriptToAdd);

        /// <summary>
        /// Runs the test script for a given Line Diff test type.
        /// </summary>
        /// <param name="TestType">The type of Line Diff test whose script should be executed.</param>
        void LineDiff_RunTestScript(string TestType);

        /// <summary>
        /// Signals that Line Diff test has started for the specified test type.
        /// </summary>
        /// <param name="TestType">The string describing the type of test that is starting.</param>
        void LineDiff_StartTest(string TestType);

        /// <summary>
        /// Signals that Line Diff test has ended for the specified test type and test status.
        /// </summary>
        /// <param name="TestType">The string identifier for the type of test that is ending.</param>
        /// <param name="TestPassFail">Indicates whether the test passed or failed.</param>
        /// <param name="TestName">The name that describes the test being ended.</param>
        void LineDiff_EndTest(string TestType, PassFailTypes TestPassFail, string TestName);

        /// <summary>
        /// Closes the relay settings window.
        /// </summary>
        void RelaySettings_OnHideWindow();

        /// <summary>
        /// Closes the template library and updates or loads the RTF template, depending on the user action.
        /// </summary>
        /// <param name="selectedTemplatePath">Name of the selected RTF template. An empty string is passed in when user clicked cancel.</param>
        void TemplateLibrary_OnHideWindow(string selectedTemplatePath);

        /// <summary>
        /// Handles the event when the ALLERIA window is hidden.
        /// </summary>
        void ALLERIA_OnHideWindow();

        /// <summary>
        /// Loads ALLERIA data from specified XML strings.
        /// </summary>
        /// <param name="InstanceID">Instance ID to target the correct ALLERIA window.</param>
        /// <param name="NPData">Name Plate settings XML string to load.</param>
        /// <param name="ResultsData">Results data XML string to load.</param>
        void ALLERIA_LoadData(string InstanceID, string NPData, string ResultsData);

        /// <summary>
        /// Saves ALLERIA data for a specific test type and result, along with a test name.
        /// </summary>
        /// <param name="TestType">The type of ALLERIA test to be saved.</param>
        /// <param name="TestPassFail">The pass/fail result of the test.</param>
        /// <param name="TestName">The name to be associated with the saved test data.</param>
        void ALLERIA_SaveData(string TestType, PassFailTypes TestPassFail, string TestName);

        /// <summary>
        /// Adds a specific script to the test sequence for a given ALLERIA test type.
        /// </summary>
        /// <param name="TestType">The type of ALLERIA test to which the script will be added.</param>
        /// <param name="ScriptToAdd">The script to add to the test sequence.</param>
        /// <returns>
        /// Returns true if the script was successfully added; otherwise, false.
        /// </returns>
        bool ALLERIA_AddToScript(string TestType, string ScriptToAdd);

        /// <summary>
        /// Runs the test script for a given ALLERIA test type.
        /// </summary>
        /// <param name="TestType">The type of ALLERIA test whose script should be executed.</param>
        void ALLERIA_RunTestScript(string TestType);

        /// <summary>
        /// Signals that the ALLERIA test has started for the specified test type.
        /// </summary>
        /// <param name="TestType">The string describing the type of test that is starting.</param>
        /// <param name="ForceAutoOff">Optional auto-off override in ms.</param>
        /// <param name="ForceHeartBeat">Optional heartbeat override in ms.</param>
        void ALLERIA_StartTest(string TestType, int? ForceAutoOff = null, int? ForceHeartBeat = null);

        /// <summary>
        /// Signals that ALLERIA test has ended for the specified test type and test status.
        /// </summary>
        /// <param name="TestType">The string identifier for the type of test that is ending.</param>
        /// <param name="TestPassFail">Indicates whether the test passed or failed.</param>
        /// <param name="TestName">The name that describes the test being ended.</param>
        void ALLERIA_EndTest(string TestType, PassFailTypes TestPassFail, string TestName = "");

        /// <summary>
        /// Loads the curves to the list box picker in ALLERIA.
        /// </summary>
        /// <param name="curves">Reference to the list box picker's list.</param>
        void ALLERIA_LoadCurves(ref List<ThreeColumnPickerRecord> curves);

        /// <summary>
        /// Loads the curve data for the graph box.
        /// </summary>
        /// <param name="curveType">Curve type.</param>
        /// <param name="manuf">Manufacturer.</param>
        /// <param name="model">Model.</param>
        /// <param name="curveName">Name of the curve.</param>
        /// <param name="fTdm">Tdm value.</param>
        /// <param name="fXScale">X scale.</param>
        /// <param name="AssignXY">Delegate that receives each X and Y value.</param>
        void ALLERIA_LoadCurveData(string curveType, string manuf, string model, string curveName, float fTdm, float fXScale, Action<double, double> AssignXY);

        /// <summary>
        /// Closes the PowerDB table editor and processes any returned script.
        /// </summary>
        /// <param name="RetScript">The script returned from the PDB table editor.</param>
        void PdbTableEditor_OnHideWindow(string RetScript);

        /// <summary>
        /// Retrieves the default system frequency for AC power calculations.
        /// </summary>
        /// <returns>
        /// The default frequency of the electrical system in Hertz (Hz).
        /// </returns>
        float GetDefaultFreq();

        /// <summary>
        /// Opens the application log file.
        /// </summary>
        void OpenAppLog();

        /// <summary>
        /// Opens the driver log file.
        /// </summary>
        void OpenDriverLog();

        /// <summary>
        /// Executes the supplied action under the driver's internal lock.
        /// </summary>
        /// <param name="action">Action to execute while holding the lock.</param>
        void ExecuteLockedAction(Action action);
    }
}
