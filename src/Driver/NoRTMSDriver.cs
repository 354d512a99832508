namespace RtmsApp.Driver
{
    using MeggerSpace;
    using RtmsApp.Settings;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Driver used when the app is started without a driver name: there is no test set behind it.
    /// Outputs do nothing, flags keep what they are set to, the vector queue holds the queued waits
    /// until their time has passed or a simulated contact ends them, the monitor never closes and
    /// messages go to the console. Curves, load and save come only from a driver, so they give
    /// nothing here.
    /// </summary>
    public class NoRTMSDriver : IDriver
    {
        private bool _isAborted;
        private bool _isTestRunning;
        private bool _isSimulateContact;
        private bool _useQueuedTimerReset;
        private int _numCurrents;
        private int _batteryVoltage = 48;
        private bool _batteryOn;
        private int _queuedWaitMs;
        private DateTime _queueEmptyAt;

        public event PropertyChangedEventHandler PropertyChanged;

        #region <<---  Miscellaneous  --->>

        /// <summary>
        /// Never alive: there is no driver program to answer.
        /// </summary>
        public bool IsAlive => false;

        public void Close()
        {
            // Nothing is open without a driver.
        }

        public void LogMsg(string Msg)
        {
            Console.WriteLine(Msg);
        }

        public bool IsAborted
        {
            get => _isAborted;
            set => SetProperty(ref _isAborted, value);
        }

        public void Abort()
        {
            IsAborted = true;
        }

        public bool IsTestRunning
        {
            get => _isTestRunning;
            set => SetProperty(ref _isTestRunning, value);
        }

        public bool IsSimulateContact
        {
            get => _isSimulateContact;
            set => SetProperty(ref _isSimulateContact, value);
        }

        #endregion Miscellaneous

        #region <<---  Test Sending Interface  --->>

        /// <summary>
        /// Nothing is output; on execute the waits queued so far start to run.
        /// </summary>
        public void ApplyVectorsEx(bool bExecute)
        {
            if (!bExecute)
                return;
            _queueEmptyAt = DateTime.Now.AddMilliseconds(_queuedWaitMs);
            _queuedWaitMs = 0;
        }

        /// <summary>
        /// Nothing is output; the prefault time is queued as a wait, as the driver does.
        /// </summary>
        public void ApplyVectors(VectorArray CurrentVectors, VectorArray VoltageVectors, bool bPhaseReset = false, int PrefaultMs = 0, float fPrefaultCurrent = 0f, float fPrefaultVoltage = 0f)
        {
            PushWaitMs(PrefaultMs);
            ApplyVectorsEx(true);
        }

        /// <summary>
        /// Nothing is output, so no contact can be seen.
        /// </summary>
        public bool ApplyVectorsAndCheckPointsForClosure(VectorArray PrefaultCurrentVectors, VectorArray PrefaultVoltageVectors, VectorArray FaultCurrentVectors, VectorArray FaultVoltageVectors, float FaultMs, float PrefaultMs)
        {
            return false;
        }

        public void StartTimerOnApply(bool StartTimer)
        {
            // No test set: there is no timer.
        }

        public void StopTimerOnApply(bool StopTimer)
        {
            // No test set: there is no timer.
        }

        /// <summary>
        /// No timer runs, so no time has passed.
        /// </summary>
        public float GetTimeSeconds()
        {
            return 0f;
        }

        /// <summary>
        /// The monitor is never closed without a test set.
        /// </summary>
        public bool QuickGetMonitor()
        {
            return false;
        }

        public void DoGetPresentValues()
        {
            // No test set: there are no present values.
        }

        public bool GetUseQueuedTimerReset()
        {
            return _useQueuedTimerReset;
        }

        public void SetUseQueuedTimerReset(bool bUseQueuedTimerReset)
        {
            _useQueuedTimerReset = bUseQueuedTimerReset;
        }

        public void ResetTimer()
        {
            // No test set: there is no timer.
        }

        #endregion Test Sending Interface

        public void SendPhaseReset()
        {
            // No test set: nothing is output.
        }

        public void ConfigureMonitor(int InputPost, bool bVoltageMode, bool bNormClosed, bool bHornEnabled, bool bLatched, int VoltageThreshold, int Debounce)
        {
            // No test set: there is no monitor to configure.
        }

        public void ConfigureMonitor(BinaryInputSettingsModel BinarySettings)
        {
            // No test set: there is no monitor to configure.
        }

        /// <summary>
        /// Keeps the number of currents asked for, which GetNumCurrents then gives back.
        /// </summary>
        public void Configure(int NumRequestedCurrents)
        {
            _numCurrents = NumRequestedCurrents;
        }

        public void Configure(BinaryInputSettingsModel BinarySettings, int NumRequestedCurrents, (int ChanNdx, float Current)[] rangeCurrents = null)
        {
            Configure(NumRequestedCurrents);
        }

        public int GetNumCurrents()
        {
            return _numCurrents;
        }

        /// <summary>
        /// No voltages are ever requested.
        /// </summary>
        public int GetNumVoltages()
        {
            return 0;
        }

        public void AllOff()
        {
            // No test set: nothing is output.
        }

        public void AllOffWithIRIG()
        {
            // No test set: nothing is output.
        }

        /// <summary>
        /// Empty once the applied waits' time has passed, or once a simulated contact ends them.
        /// </summary>
        public bool IsVectorQueueEmpty()
        {
            return IsSimulateContact || DateTime.Now >= _queueEmptyAt;
        }

        /// <summary>
        /// IRIG is never set.
        /// </summary>
        public int IrigMsRemaining => 0;

        /// <summary>
        /// IRIG is never enabled without a test set.
        /// </summary>
        public bool PushIrigIfEnabled()
        {
            return false;
        }

        public void ConcatWriteData(bool bFlag)
        {
            // No test set: nothing is written.
        }

        public void PushWaitMs(int WaitMs)
        {
            _queuedWaitMs += WaitMs;
        }

        /// <summary>
        /// No contact but a simulated one can end the wait, so it is queued for its whole time.
        /// </summary>
        public void PushWaitContact(int WaitMs)
        {
            _queuedWaitMs += WaitMs;
        }

        public void InitCurrentVectors(VectorArray CurrentVectors)
        {
            // No test set: nothing is output.
        }

        public void InitVoltageVectors(VectorArray VoltageVectors)
        {
            // No test set: nothing is output.
        }

        public void SendExecuteCommand()
        {
            // No test set: nothing is sent.
        }

        /// <summary>
        /// No channel limits apply: the requested time is allowed.
        /// </summary>
        public int GetMaxApplyTimeForCurrents(VectorArray CurrentVectors, int RequestedApplyTimeMs)
        {
            return RequestedApplyTimeMs;
        }

        /// <summary>
        /// No channel limits apply: any currents are allowed.
        /// </summary>
        public bool ValidateCurrentVectors(VectorArray CurrentVectors, float fApplyTimeMs = 0)
        {
            return true;
        }

        /// <summary>
        /// No channel limits apply: any voltages are allowed.
        /// </summary>
        public bool ValidateVoltageVectors(VectorArray VoltageVectors)
        {
            return true;
        }

        public bool IsVariableVoltageThresholdEnabled(int BinNum)
        {
            return false;
        }

        public void EnableOpenCircuitAlarm(bool bEnable)
        {
            // No test set: there is no alarm.
        }

        public void EnableDeviationAlarm(bool bEnable)
        {
            // No test set: there is no alarm.
        }

        public bool HasBatterySimulator => false;

        /// <summary>
        /// Starts at 48 V, the LineDiff settings' default, and keeps what it is set to.
        /// </summary>
        public int BatteryVoltage
        {
            get => _batteryVoltage;
            set => SetProperty(ref _batteryVoltage, value);
        }

        public bool BatteryOn
        {
            get => _batteryOn;
            set => SetProperty(ref _batteryOn, value);
        }

        /// <summary>
        /// Keeps the state asked for, as BatteryOn and BatteryVoltage give it back.
        /// </summary>
        public void TurnBatSimOn(bool bFlag, int Voltage)
        {
            BatteryOn = bFlag;
            BatteryVoltage = Voltage;
        }

        public void OnRTMSConfig()
        {
            // No driver program: there is no configuration window.
        }

        public void OnRTMSHome()
        {
            // No driver program: there is no home window.
        }

        public void OnRTMSReport()
        {
            // No driver program: there is no report.
        }

        /// <summary>
        /// Without a driver only the frequency is known; the other values keep their defaults.
        /// </summary>
        public void UpdateGlobalsFromRTMS()
        {
            App.RTMSCfg.DefaultFreqHz = GetDefaultFreq();
        }

        public void LineDiff_OnHideWindow()
        {
            // No driver program to tell.
        }

        public void LineDiff_LoadData(string InstanceID, string NPData, string ResultsData)
        {
            // Data is only sent by a driver.
        }

        public void LineDiff_SaveData(string TestType, PassFailTypes TestPassFail, string TestName)
        {
            // No driver program to save to.
        }

        /// <summary>
        /// There is no script to add to.
        /// </summary>
        public bool LineDiff_AddToScript(string TestType, string ScriptToAdd)
        {
            return false;
        }

        public void LineDiff_RunTestScript(string TestType)
        {
            // There is no script to run.
        }

        public void LineDiff_StartTest(string TestType)
        {
            IsAborted = false;
            IsTestRunning = true;
        }

        public void LineDiff_EndTest(string TestType, PassFailTypes TestPassFail, string TestName)
        {
            IsTestRunning = false;
        }

        public void RelaySettings_OnHideWindow()
        {
            // No driver program to tell.
        }

        public void TemplateLibrary_OnHideWindow(string selectedTemplatePath)
        {
            // No driver program to tell.
        }

        public void ALLERIA_OnHideWindow()
        {
            // No driver program to tell.
        }

        public void ALLERIA_LoadData(string InstanceID, string NPData, string ResultsData)
        {
            // Data is only sent by a driver.
        }

        public void ALLERIA_SaveData(string TestType, PassFailTypes TestPassFail, string TestName)
        {
            // No driver program to save to.
        }

        /// <summary>
        /// There is no script to add to.
        /// </summary>
        public bool ALLERIA_AddToScript(string TestType, string ScriptToAdd)
        {
            return false;
        }

        public void ALLERIA_RunTestScript(string TestType)
        {
            // There is no script to run.
        }

        /// <summary>
        /// The auto-off and heartbeat overrides concern the test set only.
        /// </summary>
        public void ALLERIA_StartTest(string TestType, int? ForceAutoOff = null, int? ForceHeartBeat = null)
        {
            IsAborted = false;
            IsTestRunning = true;
        }

        public void ALLERIA_EndTest(string TestType, PassFailTypes TestPassFail, string TestName = "")
        {
            IsTestRunning = false;
        }

        public void ALLERIA_LoadCurves(ref List<ThreeColumnPickerRecord> curves)
        {
            // The curve library belongs to the driver: no curves are added.
        }

        public void ALLERIA_LoadCurveData(string curveType, string manuf, string model, string curveName, float fTdm, float fXScale, Action<double, double> AssignXY)
        {
            // The curve library belongs to the driver: no points are given.
        }

        public void PdbTableEditor_OnHideWindow(string RetScript)
        {
            // No driver program to tell.
        }

        /// <summary>
        /// 60 Hz when no driver gives the user's setting.
        /// </summary>
        public float GetDefaultFreq()
        {
            return 60f;
        }

        public void OpenAppLog()
        {
            // The app logs to the console only.
        }

        public void OpenDriverLog()
        {
            // There is no driver log.
        }

        /// <summary>
        /// Nothing else drives this instance, so the action runs directly.
        /// </summary>
        public void ExecuteLockedAction(Action action)
        {
            action();
        }

        private void SetProperty<T>(ref T store, T value, [CallerMemberName] string propertyName = "")
        {
            if (EqualityComparer<T>.Default.Equals(store, value))
                return;
            store = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
