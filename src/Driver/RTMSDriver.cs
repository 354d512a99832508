namespace RtmsApp.Driver
{
    using MeggerSpace;
    using RtmsApp.ALLERIA;
    using RtmsApp.ALLERIA.RTMSReport;
    using RtmsApp.LineDiff;
    using RtmsApp.LineDiff.RTMSReport;
    using RtmsApp.Settings;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.ServiceModel;
    using static RtmsApp.ALLERIA.ViewModels.EZIVM;

    /// <summary>
    /// Driver that talks to the RTMS driver program, whose name was given on the command line,
    /// over a WCF named pipe (IRtmsDriverInterface). Channel calls let their exceptions through,
    /// except IsAlive, LogMsg and Close, which may run after the driver is gone.
    /// </summary>
    public class RTMSDriver : IDriver
    {
        /// <summary>
        /// Driver variable holding the user's default frequency in Hz.
        /// </summary>
        private const string DefaultFreqTag = "DefaultFreqHz";

        /// <summary>
        /// Prefix of the report tags sent with saved data.
        /// </summary>
        private const string ReportPrefix = "Prefix__";

        private readonly DriverClient _client;

        /// <summary>
        /// The driver's internal lock. Monitor is re-entrant, so a locked action may call the
        /// driver's other members.
        /// </summary>
        private readonly object _sync = new object();

        /// <summary>
        /// Instance IDs from the last LoadData, sent back with every call for that window.
        /// </summary>
        private string _ldInstanceId = "";
        private string _ezInstanceId = "";

        /// <summary>
        /// When the IRIG start pushed by PushIrigIfEnabled falls due; null when IRIG is not in use.
        /// </summary>
        private DateTime? _irigStart;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Creates the client for the named driver. No call is made until a member is used.
        /// </summary>
        /// <param name="driverName">The driver's name, as given on the command line.</param>
        public RTMSDriver(string driverName)
        {
            // Timeouts and size limits as the app's own service host uses them.
            var binding = new NetNamedPipeBinding() { ReceiveTimeout = TimeSpan.FromMinutes(10), SendTimeout = TimeSpan.FromMinutes(10), MaxReceivedMessageSize = int.MaxValue, MaxBufferSize = int.MaxValue, ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max };
            _client = new DriverClient(binding, new EndpointAddress($"net.pipe://localhost/{driverName}"));
        }

        private IRtmsDriverInterface Ch => _client.Ch;

        /// <summary>
        /// Gives the driver the address of the app's service, for its calls into the app, then
        /// reads the driver's CT settings and frequency, so a window shown before any load uses them.
        /// </summary>
        /// <param name="pipeUri">Address returned by App.CreateServiceHost.</param>
        public void CreateCallbackInterface(string pipeUri)
        {
            Ch.CreateCallbackInterface(pipeUri);
            UpdateGlobalsFromRTMS();
        }

        #region <<---  Miscellaneous  --->>

        public bool IsAlive
        {
            get
            {
                if (_client.State != CommunicationState.Created && _client.State != CommunicationState.Opened)
                    return false;
                try
                {
                    return Ch.IsAlive();
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        public void Close()
        {
            try
            {
                _client.Close();
            }
            catch (Exception e) when (e is CommunicationException || e is TimeoutException)
            {
                _client.Abort();
            }
        }

        public void LogMsg(string Msg)
        {
            try
            {
                Ch.LogMsg(Msg);
            }
            catch (Exception e) when (e is CommunicationException || e is TimeoutException || e is ObjectDisposedException)
            {
                // The driver is gone; there is nowhere to log to.
            }
        }

        public bool IsAborted
        {
            get => Ch.IsAborted();
            set
            {
                if (value)
                    Ch.Abort();
                else
                    Ch.ClearAbort();
            }
        }

        public void Abort()
        {
            Ch.Abort();
        }

        public bool IsTestRunning
        {
            get => Ch.IsTestRunning();
            set => Ch.SetTestRunning(value);
        }

        public bool IsSimulateContact
        {
            get => Ch.IsSimulatedContact();
            set
            {
                if (value)
                    Ch.SimulateContact();
                else
                    Ch.ClearSimulatedContact();
            }
        }

        #endregion Miscellaneous

        #region <<---  Test Sending Interface  --->>

        public void ApplyVectorsEx(bool bExecute)
        {
            Ch.ApplyVectorsEx(bExecute);
        }

        /// <summary>
        /// With a prefault time, the vectors are first output scaled to the prefault amplitudes
        /// for that time, then as given.
        /// </summary>
        public void ApplyVectors(VectorArray CurrentVectors, VectorArray VoltageVectors, bool bPhaseReset = false, int PrefaultMs = 0, float fPrefaultCurrent = 0f, float fPrefaultVoltage = 0f)
        {
            if (bPhaseReset)
                Ch.ResetPhase();

            if (PrefaultMs > 0)
            {
                InitCurrentVectors(VectorArray.MakeDeepCopy(CurrentVectors, fPrefaultCurrent));
                InitVoltageVectors(VectorArray.MakeDeepCopy(VoltageVectors, fPrefaultVoltage));
                Ch.PushWaitMsState(PrefaultMs);
            }

            InitCurrentVectors(CurrentVectors);
            InitVoltageVectors(VoltageVectors);
            Ch.ApplyVectors();
        }

        public bool ApplyVectorsAndCheckPointsForClosure(VectorArray PrefaultCurrentVectors, VectorArray PrefaultVoltageVectors, VectorArray FaultCurrentVectors, VectorArray FaultVoltageVectors, float FaultMs, float PrefaultMs)
        {
            InitCurrentVectors(PrefaultCurrentVectors);
            InitVoltageVectors(PrefaultVoltageVectors);
            Ch.PushWaitMsState((int)PrefaultMs);
            InitCurrentVectors(FaultCurrentVectors);
            InitVoltageVectors(FaultVoltageVectors);
            return Ch.ApplyVectorsAndCheckPointForClosure(FaultMs, PrefaultMs, true);
        }

        public void StartTimerOnApply(bool StartTimer)
        {
            Ch.StartTimerOnApply(StartTimer);
        }

        public void StopTimerOnApply(bool StopTimer)
        {
            Ch.StopTimerOnApply(StopTimer);
        }

        public float GetTimeSeconds()
        {
            return Ch.GetTimeSeconds();
        }

        public bool QuickGetMonitor()
        {
            return Ch.QuickGetMonitor();
        }

        public void DoGetPresentValues()
        {
            Ch.DoGetPresentValues();
        }

        public bool GetUseQueuedTimerReset()
        {
            return Ch.GetUseQueuedTimerReset();
        }

        public void SetUseQueuedTimerReset(bool bUseQueuedTimerReset)
        {
            Ch.SetUseQueuedTimerReset(bUseQueuedTimerReset);
        }

        public void ResetTimer()
        {
            Ch.ResetTimer();
        }

        #endregion Test Sending Interface

        public void SendPhaseReset()
        {
            Ch.ResetPhase();
        }

        public void ConfigureMonitor(int InputPost, bool bVoltageMode, bool bNormClosed, bool bHornEnabled, bool bLatched, int VoltageThreshold, int Debounce)
        {
            Ch.ConfigureMonitor(InputPost, bVoltageMode, bNormClosed, bHornEnabled, bLatched, VoltageThreshold, Debounce);
        }

        public void ConfigureMonitor(BinaryInputSettingsModel BinarySettings)
        {
            Ch.ConfigureMonitor(BinarySettings.InputNum, BinarySettings.IsVoltageMode, BinarySettings.IsNormallyClosed, BinarySettings.IsHornEnabled, BinarySettings.IsLatched, (int)Math.Round(BinarySettings.VoltageThreshold), BinarySettings.DebounceMs);
        }

        public void Configure(int NumRequestedCurrents)
        {
            Ch.RequestNumCurrents(NumRequestedCurrents);
            Ch.Configure();
        }

        public void Configure(BinaryInputSettingsModel BinarySettings, int NumRequestedCurrents, (int ChanNdx, float Current)[] rangeCurrents = null)
        {
            Ch.RequestNumCurrents(NumRequestedCurrents);
            ConfigureMonitor(BinarySettings);
            foreach (var range in rangeCurrents ?? new (int ChanNdx, float Current)[0])
                Ch.SetCurrentRange(range.ChanNdx, range.Current);
            Ch.Configure();
        }

        public int GetNumCurrents()
        {
            return Ch.GetNumCurrents();
        }

        public int GetNumVoltages()
        {
            return Ch.GetNumVoltages();
        }

        public void AllOff()
        {
            Ch.AllOff();
        }

        /// <summary>
        /// The IRIG start is delayed by the LineDiff settings' IRIG-B start delay.
        /// </summary>
        public void AllOffWithIRIG()
        {
            Ch.AllOffWithIRIG(LineDiffController.NPData.LineDiffSettings.IrigBStartDelaySeconds);
        }

        /// <summary>
        /// The queue is empty when the driver has no events left to run.
        /// </summary>
        public bool IsVectorQueueEmpty()
        {
            return Ch.QueryEventCount() == 0;
        }

        /// <summary>
        /// Milliseconds to the IRIG start; negative (the time since) once it has passed, 0 when
        /// IRIG is not in use.
        /// </summary>
        public int IrigMsRemaining => (_irigStart == null) ? 0 : (int)(_irigStart.Value - DateTime.Now).TotalMilliseconds;

        /// <summary>
        /// Queues an IRIG start, delayed by the LineDiff settings' IRIG-B start delay, when the
        /// driver has IRIG mode on.
        /// </summary>
        public bool PushIrigIfEnabled()
        {
            if (!Ch.IsIRIGModeEnabled())
            {
                _irigStart = null;
                return false;
            }

            int secs = LineDiffController.NPData.LineDiffSettings.IrigBStartDelaySeconds;
            Ch.PushIrigState(secs);
            _irigStart = DateTime.Now.AddSeconds(secs);
            return true;
        }

        public void ConcatWriteData(bool bFlag)
        {
            Ch.ConcatWriteData(bFlag);
        }

        public void PushWaitMs(int WaitMs)
        {
            Ch.PushWaitMsState(WaitMs);
        }

        public void PushWaitContact(int WaitMs)
        {
            Ch.PushWaitContactState(WaitMs);
        }

        /// <summary>
        /// Stages each vector on the channel of its index; null stages nothing.
        /// </summary>
        public void InitCurrentVectors(VectorArray CurrentVectors)
        {
            if (CurrentVectors == null)
                return;
            for (int i = 0; i < CurrentVectors.Vectors.Count; i++)
            {
                Vector v = CurrentVectors.Vectors[i];
                Ch.InitCurrentVector((short)i, v.Amp, v.Phase, v.Freq, v.IsOn);
            }
        }

        /// <summary>
        /// Stages each vector on the channel of its index; null stages nothing.
        /// </summary>
        public void InitVoltageVectors(VectorArray VoltageVectors)
        {
            if (VoltageVectors == null)
                return;
            for (int i = 0; i < VoltageVectors.Vectors.Count; i++)
            {
                Vector v = VoltageVectors.Vectors[i];
                Ch.InitVoltageVector((short)i, v.Amp, v.Phase, v.Freq, v.IsOn);
            }
        }

        public void SendExecuteCommand()
        {
            Ch.SendExecuteCommand(true, 0);
        }

        /// <summary>
        /// The driver does not give its channel limits, so the requested time is allowed.
        /// </summary>
        public int GetMaxApplyTimeForCurrents(VectorArray CurrentVectors, int RequestedApplyTimeMs)
        {
            return RequestedApplyTimeMs;
        }

        /// <summary>
        /// The driver does not give its channel limits, so any currents given are allowed.
        /// </summary>
        public bool ValidateCurrentVectors(VectorArray CurrentVectors, float fApplyTimeMs = 0)
        {
            return CurrentVectors != null;
        }

        /// <summary>
        /// The driver does not give its channel limits, so any voltages are allowed.
        /// </summary>
        public bool ValidateVoltageVectors(VectorArray VoltageVectors)
        {
            return true;
        }

        public bool IsVariableVoltageThresholdEnabled(int BinNum)
        {
            return Ch.IsVariableVoltageThresholdEnabled(BinNum);
        }

        public void EnableOpenCircuitAlarm(bool bEnable)
        {
            Ch.EnableOpenCircuitAlarm(bEnable);
        }

        public void EnableDeviationAlarm(bool bEnable)
        {
            Ch.EnableDeviationAlarm(bEnable);
        }

        public bool HasBatterySimulator => Ch.HasBatterySimulator();

        public int BatteryVoltage
        {
            get => Ch.GetBatteryVoltage();
            set => Ch.TurnBatSimOn(BatteryOn, value);
        }

        public bool BatteryOn
        {
            get => Ch.GetBatteryOn();
            set => Ch.TurnBatSimOn(value, BatteryVoltage);
        }

        public void TurnBatSimOn(bool bFlag, int Voltage)
        {
            Ch.TurnBatSimOn(bFlag, Voltage);
        }

        /// <summary>
        /// The driver offers no call to open its windows; the request is only logged.
        /// </summary>
        public void OnRTMSConfig()
        {
            LogMsg("RTMS configuration window requested; the driver offers no call for it.");
        }

        /// <summary>
        /// The driver offers no call to open its windows; the request is only logged.
        /// </summary>
        public void OnRTMSHome()
        {
            LogMsg("RTMS home window requested; the driver offers no call for it.");
        }

        /// <summary>
        /// The driver offers no call to open its windows; the request is only logged.
        /// </summary>
        public void OnRTMSReport()
        {
            LogMsg("RTMS report requested; the driver offers no call for it.");
        }

        /// <summary>
        /// Fills App.RTMSCfg with the driver's active CT settings and default frequency.
        /// </summary>
        public void UpdateGlobalsFromRTMS()
        {
            RTMSCfgModel cfg = App.RTMSCfg;
            float priI = cfg.PrimaryI, secI = cfg.SecondaryI, priV = 0f, secV = 0f;
            bool priEnabledI = cfg.IsPrimaryEnabledI, priEnabledV = false;
            Ch.GetActiveCTPTSettings(ref priI, ref secI, ref priEnabledI, ref priV, ref secV, ref priEnabledV);
            cfg.PrimaryI = priI;
            cfg.SecondaryI = secI;
            cfg.IsPrimaryEnabledI = priEnabledI;
            cfg.DefaultFreqHz = GetDefaultFreq();
        }

        public void LineDiff_OnHideWindow()
        {
            Ch.LineDiff_OnWindowHidden();
        }

        /// <summary>
        /// Keeps the instance ID and loads the data into the LineDiff controller's models; the
        /// settings go first, since they rebuild the result rows.
        /// </summary>
        public void LineDiff_LoadData(string InstanceID, string NPData, string ResultsData)
        {
            _ldInstanceId = InstanceID;
            App.DispatchInvoke(() =>
            {
                LineDiffController.NPData.Load(NPData, LineDiffController.ResultData);
                LineDiffController.ResultData.Load(ResultsData, LineDiffController.NPData);
            });
        }

        /// <summary>
        /// Sends the saved models with their report scripts. An empty TestType sends the subforms of
        /// all views reported; an empty TestName takes the view's own test name.
        /// </summary>
        public void LineDiff_SaveData(string TestType, PassFailTypes TestPassFail, string TestName)
        {
            var helper = new LineDiffRTMSReportHelper(LineDiffController.NPData, LineDiffController.ResultData);
            (string npScript, string resScript) = helper.GetReportData(ReportPrefix);

            string subforms = helper.SubformLookup[Views.Settings];
            if (string.IsNullOrEmpty(TestType))
                subforms += string.Concat(helper.SubformLookup.Where(x => x.Key != Views.Settings).Select(x => x.Value));
            else if (Enum.TryParse(TestType, out Views view))
            {
                if (helper.SubformLookup.TryGetValue(view, out string viewSubforms))
                    subforms += viewSubforms;
                if (string.IsNullOrEmpty(TestName))
                    helper.TestNameLookup.TryGetValue(view, out TestName);
            }

            Ch.LineDiff_Save(_ldInstanceId, LineDiffController.NPData.Save(LineDiffController.ResultData), LineDiffController.ResultData.Save(), npScript, resScript, TestType, (int)TestPassFail, TestName ?? "", subforms);
        }

        public bool LineDiff_AddToScript(string TestType, string ScriptToAdd)
        {
            return Ch.LineDiff_AddToScript(_ldInstanceId, TestType, ScriptToAdd);
        }

        public void LineDiff_RunTestScript(string TestType)
        {
            Ch.LineDiff_RunTestScript(_ldInstanceId, TestType);
        }

        public void LineDiff_StartTest(string TestType)
        {
            Ch.ClearAbort();
            Ch.SetTestRunning(true);
            LogMsg("LineDiff start " + TestType + ": " + Ch.LineDiff_OnStartEndTest(_ldInstanceId, TestType, true));
        }

        public void LineDiff_EndTest(string TestType, PassFailTypes TestPassFail, string TestName)
        {
            LineDiff_SaveData(TestType, TestPassFail, TestName);
            LogMsg("LineDiff end " + TestType + ": " + Ch.LineDiff_OnStartEndTest(_ldInstanceId, TestType, false));
            Ch.SetTestRunning(false);
        }

        public void RelaySettings_OnHideWindow()
        {
            Ch.RelaySettings_OnWindowHidden();
        }

        public void TemplateLibrary_OnHideWindow(string selectedTemplatePath)
        {
            Ch.TemplateLibrary_OnWindowHidden(selectedTemplatePath ?? "");
        }

        public void ALLERIA_OnHideWindow()
        {
            Ch.ALLERIA_OnWindowHidden();
        }

        /// <summary>
        /// Keeps the instance ID and loads the data into the ALLERIA controller's models; the
        /// settings go first, since they rebuild the result rows.
        /// </summary>
        public void ALLERIA_LoadData(string InstanceID, string NPData, string ResultsData)
        {
            _ezInstanceId = InstanceID;
            App.DispatchInvoke(() =>
            {
                ALLERIAController.NPData.Load(NPData, ALLERIAController.ResultData);
                ALLERIAController.ResultData.Load(ResultsData, ALLERIAController.NPData);
            });
        }

        /// <summary>
        /// Sends the saved models with their report scripts. An empty TestType sends the subforms of
        /// all views reported; an empty TestName takes the view's own test name.
        /// </summary>
        public void ALLERIA_SaveData(string TestType, PassFailTypes TestPassFail, string TestName)
        {
            var helper = new EZIRTMSReportHelper(ALLERIAController.NPData, ALLERIAController.ResultData, ALLERIAController.CurvePointData);
            (string npScript, string resScript) = helper.GetReportData(ReportPrefix);

            string subforms = helper.SubformLookup[ALLERIAViews.Settings];
            if (string.IsNullOrEmpty(TestType))
                subforms += string.Concat(helper.SubformLookup.Where(x => x.Key != ALLERIAViews.Settings).Select(x => x.Value));
            else if (Enum.TryParse(TestType, out ALLERIAViews view))
            {
                if (helper.SubformLookup.TryGetValue(view, out string viewSubforms))
                    subforms += viewSubforms;
                if (string.IsNullOrEmpty(TestName))
                    helper.TestNameLookup.TryGetValue(view, out TestName);
            }

            Ch.ALLERIA_Save(_ezInstanceId, ALLERIAController.NPData.Save(), ALLERIAController.ResultData.Save(), npScript, resScript, TestType, (int)TestPassFail, TestName ?? "", subforms);
        }

        public bool ALLERIA_AddToScript(string TestType, string ScriptToAdd)
        {
            return Ch.ALLERIA_AddToScript(_ezInstanceId, TestType, ScriptToAdd);
        }

        public void ALLERIA_RunTestScript(string TestType)
        {
            Ch.ALLERIA_RunTestScript(_ezInstanceId, TestType);
        }

        /// <summary>
        /// The driver offers no call for the auto-off and heartbeat overrides; they are only
        /// logged.
        /// </summary>
        public void ALLERIA_StartTest(string TestType, int? ForceAutoOff = null, int? ForceHeartBeat = null)
        {
            if (ForceAutoOff != null || ForceHeartBeat != null)
                LogMsg($"ALLERIA start {TestType}: auto-off {ForceAutoOff} ms, heartbeat {ForceHeartBeat} ms not applied");
            Ch.ClearAbort();
            Ch.SetTestRunning(true);
            LogMsg("ALLERIA start " + TestType + ": " + Ch.ALLERIA_OnStartEndTest(_ezInstanceId, TestType, true));
        }

        public void ALLERIA_EndTest(string TestType, PassFailTypes TestPassFail, string TestName = "")
        {
            ALLERIA_SaveData(TestType, TestPassFail, TestName);
            LogMsg("ALLERIA end " + TestType + ": " + Ch.ALLERIA_OnStartEndTest(_ezInstanceId, TestType, false));
            Ch.SetTestRunning(false);
        }

        /// <summary>
        /// Each curve the driver lists is "type|manufacturer|model|curve": the columns show the
        /// last three, and the whole string is kept as the curve name.
        /// </summary>
        public void ALLERIA_LoadCurves(ref List<ThreeColumnPickerRecord> curves)
        {
            int count = Ch.GetCurveList("");
            for (int i = 0; i < count; i++)
            {
                string info = Ch.GetCurveInfo(i);
                string[] parts = info.Split('|');
                if (parts.Length != 4)
                {
                    LogMsg("Curve skipped, not type|manufacturer|model|curve: " + info);
                    continue;
                }
                curves.Add(new ThreeColumnPickerRecord { m_Col1 = parts[1], m_Col2 = parts[2], m_Col3 = parts[3], m_Extra = info });
            }
        }

        /// <summary>
        /// The driver gives the points as consecutive X, Y pairs of little-endian 32-bit floats.
        /// </summary>
        public void ALLERIA_LoadCurveData(string curveType, string manuf, string model, string curveName, float fTdm, float fXScale, Action<double, double> AssignXY)
        {
            byte[] points = Ch.GetCurvePoints(curveType, manuf, model, curveName, fTdm, "", fXScale, "") ?? new byte[0];
            for (int i = 0; i + 8 <= points.Length; i += 8)
                AssignXY(BitConverter.ToSingle(points, i), BitConverter.ToSingle(points, i + 4));
        }

        public void PdbTableEditor_OnHideWindow(string RetScript)
        {
            Ch.PdbTableEditor_OnWindowHidden(RetScript);
        }

        /// <summary>
        /// The driver's DefaultFreqHz variable: 50 when it is 50, else 60.
        /// </summary>
        public float GetDefaultFreq()
        {
            return (Ch.GetFloatVar(DefaultFreqTag) == 50f) ? 50f : 60f;
        }

        /// <summary>
        /// The driver offers no call to open its logs; the request is only logged.
        /// </summary>
        public void OpenAppLog()
        {
            LogMsg("App log requested; the driver offers no call for it.");
        }

        /// <summary>
        /// The driver offers no call to open its logs; the request is only logged.
        /// </summary>
        public void OpenDriverLog()
        {
            LogMsg("Driver log requested; the driver offers no call for it.");
        }

        public void ExecuteLockedAction(Action action)
        {
            lock (_sync)
            {
                action();
            }
        }
    }
}
