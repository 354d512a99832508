// Stand-in for the test-set driver program that starts and drives RtmsApp (not available here).
// This is the driver's side of the pipe: it answers the app's IRtmsDriverInterface calls, logs
// each one and keeps the values it is given. There is no test set: nothing is output, the event
// queue holds the queued waits until their time has passed or a contact ends them, and the monitor
// closes only when told at the prompt. Windows only.
namespace RtmsDriver
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.ServiceModel;
    using RtmsApp;

    /// <summary>
    /// What one window last sent with its Save call: its data, for ld-load/ez-load, and its report scripts.
    /// </summary>
    public class SavedWindowData
    {
        public string InstanceID = "1";
        public string NPData = "";
        public string ResultsData = "";
        public string NPScript = "";
        public string ResScript = "";
    }

    /// <summary>
    /// The driver's service. Calls may come in while the prompt is inside a call to the app, so
    /// they run concurrently and off any synchronisation context.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    public class DriverService : IRtmsDriverInterface
    {
        /// <summary>
        /// Curves offered to the ALLERIA window, "type|manufacturer|model|curve", with their
        /// time formula t(multiple of pickup, time dial) in seconds (IEC 60255, IEEE C37.112 and the
        /// U.S. U2 inverse curve).
        /// </summary>
        private static readonly Dictionary<string, Func<double, double, double>> Curves = new Dictionary<string, Func<double, double, double>>
        {
            { "Overcurrent|IEC|All|IEC Curve A Standard Inverse", (m, td) => td * 0.14 / (Math.Pow(m, 0.02) - 1) },
            { "Overcurrent|IEC|All|Very Inverse", (m, td) => td * 13.5 / (m - 1) },
            { "Overcurrent|IEC|All|Extremely Inverse", (m, td) => td * 80.0 / (m * m - 1) },
            { "Overcurrent|ANSI|All|Inverse", (m, td) => td * (5.95 / (m * m - 1) + 0.18) },
            { "Overcurrent|ANSI|All|Very Inverse", (m, td) => td * (19.61 / (m * m - 1) + 0.491) },
            { "Overcurrent|ANSI|All|Extremely Inverse", (m, td) => td * (28.2 / (m * m - 1) + 0.1217) },
        };

        /// <summary>
        /// Driver variables, also set at the prompt; DefaultFreqHz is the user's frequency.
        /// </summary>
        public readonly ConcurrentDictionary<string, string> Vars = new ConcurrentDictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["DefaultFreqHz"] = "60",
            ["CT_PrimaryI"] = "1",
            ["CT_SecondaryI"] = "1",
            ["CT_PrimaryEnabledI"] = "0",
            ["IRIGMode"] = "0",
            ["HasBatterySimulator"] = "1",
            ["NumVoltages"] = "4",
        };

        public volatile bool Aborted;
        public volatile bool TestRunning;
        public volatile bool SimulatedContact;
        public volatile bool MonitorClosed;
        public float TripSeconds;
        private bool _useQueuedTimerReset;
        private int _numCurrents;
        private bool _batteryOn;
        private int _batteryVoltage = 48;

        /// <summary>
        /// Waits pushed since the last apply, and those applied, which run one after another from
        /// _appliedAt.
        /// </summary>
        private List<int> _pushedWaitsMs = new List<int>();
        private List<int> _appliedWaitsMs = new List<int>();
        private DateTime _appliedAt;

        public readonly SavedWindowData LineDiff = new SavedWindowData();
        public readonly SavedWindowData ALLERIA = new SavedWindowData();

        private ChannelFactory<IRtmsAppInterface> _appFactory;
        private IRtmsAppInterface _app;

        /// <summary>
        /// The app's service, once the app has given its address. A call that fails in the app
        /// faults the session, so a faulted channel is replaced by a new one.
        /// </summary>
        public IRtmsAppInterface App
        {
            get
            {
                if (_app != null && ((ICommunicationObject)_app).State == CommunicationState.Faulted)
                    _app = _appFactory.CreateChannel();
                return _app;
            }
        }

        private static void Log(string text)
        {
            Console.WriteLine("[app] " + text);
        }

        private float FloatVar(string tag) => float.TryParse(Vars.TryGetValue(tag, out string v) ? v : "", NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : 0f;

        private int IntVar(string tag) => (int)FloatVar(tag);

        public void CreateCallbackInterface(string pipeUri)
        {
            Log("CreateCallbackInterface " + pipeUri);
            var binding = new NetNamedPipeBinding() { ReceiveTimeout = TimeSpan.FromMinutes(10), SendTimeout = TimeSpan.FromMinutes(10), MaxReceivedMessageSize = int.MaxValue, MaxBufferSize = int.MaxValue, ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max };
            _appFactory = new ChannelFactory<IRtmsAppInterface>(binding, new EndpointAddress(pipeUri));
            _app = _appFactory.CreateChannel();
        }

        public bool IsAlive() => true;

        public string RunTagCmd(string tags, string cmd, int formId = -1)
        {
            Log($"RunTagCmd {cmd} form {formId}: {tags}");
            return "";
        }

        public void LogMsg(string msg) => Log("LOG " + msg);

        public bool IsAborted() => Aborted;

        public void Abort()
        {
            Log("Abort");
            Aborted = true;
        }

        public void ClearAbort() => Aborted = false;

        public bool IsTestRunning() => TestRunning;

        public void SetTestRunning(bool bRunning)
        {
            Log("SetTestRunning " + bRunning);
            TestRunning = bRunning;
        }

        public bool IsSimulatedContact() => SimulatedContact;

        public void ClearSimulatedContact() => SimulatedContact = false;

        public void SimulateContact()
        {
            Log("SimulateContact");
            SimulatedContact = true;
        }

        public bool InitCurrentVector(short PhaseNdx, float fAmps, float fDegrees, float fHertz, bool bOn)
        {
            Log($"InitCurrentVector I{PhaseNdx} {fAmps} A {fDegrees} deg {fHertz} Hz {(bOn ? "on" : "off")}");
            return true;
        }

        public bool InitVoltageVector(short PhaseNdx, float fAmps, float fDegrees, float fHertz, bool bOn)
        {
            Log($"InitVoltageVector V{PhaseNdx} {fAmps} V {fDegrees} deg {fHertz} Hz {(bOn ? "on" : "off")}");
            return true;
        }

        public void SendExecuteCommand(bool bHandshake, int SleepAfterExecuteMs) => Log($"SendExecuteCommand handshake {bHandshake}, sleep {SleepAfterExecuteMs} ms");

        public bool GetUseQueuedTimerReset() => _useQueuedTimerReset;

        public void SetUseQueuedTimerReset(bool bUseQueuedTimerReset) => _useQueuedTimerReset = bUseQueuedTimerReset;

        public bool ApplyVectors()
        {
            Log("ApplyVectors");
            RunPushedWaits();
            return true;
        }

        public void ApplyVectorsEx(bool bExecute)
        {
            Log("ApplyVectorsEx execute " + bExecute);
            if (bExecute)
                RunPushedWaits();
        }

        private void RunPushedWaits()
        {
            lock (_pushedWaitsMs)
            {
                _appliedWaitsMs = new List<int>(_pushedWaitsMs);
                _appliedAt = DateTime.Now;
                _pushedWaitsMs.Clear();
            }
        }

        /// <summary>
        /// Closed when the prompt has closed the monitor or simulated a contact.
        /// </summary>
        public bool ApplyVectorsAndCheckPointForClosure(float fPulseMilliseconds, float fDwellMillis, bool bExitOnClose)
        {
            Log($"ApplyVectorsAndCheckPointForClosure pulse {fPulseMilliseconds} ms, dwell {fDwellMillis} ms");
            return MonitorClosed || SimulatedContact;
        }

        public void SaveAsPrefault() => Log("SaveAsPrefault");

        public void StartTimerOnApply(bool bStartTimer) => Log("StartTimerOnApply " + bStartTimer);

        public void StopTimerOnApply(bool bStopTimer) => Log("StopTimerOnApply " + bStopTimer);

        /// <summary>
        /// The trip time set with the monitor at the prompt.
        /// </summary>
        public float GetTimeSeconds() => TripSeconds;

        public bool QuickGetMonitor() => MonitorClosed;

        public void ResetTimer() => Log("ResetTimer");

        public void ConfigureMonitor(int Input, bool bVoltageMode, bool bNormClosed, bool bHornEnabled, bool bLatched, int VoltageThreshold, int Debounce)
        {
            Log($"ConfigureMonitor input {Input}, voltage mode {bVoltageMode}, NC {bNormClosed}, horn {bHornEnabled}, latched {bLatched}, {VoltageThreshold} V, debounce {Debounce} ms");
        }

        public void Configure() => Log($"Configure ({_numCurrents} currents)");

        public void SetLatchAndInputPost(int nLatchMonitor, int nInputPost) => Log($"SetLatchAndInputPost {nLatchMonitor} {nInputPost}");

        public void SetCurrentRange(int chanNum, float fAmp) => Log($"SetCurrentRange I{chanNum} {fAmp} A");

        public void AllOff() => Log("AllOff");

        public void AllOffWithIRIG(int NumSecondsToAdd) => Log($"AllOffWithIRIG +{NumSecondsToAdd} s");

        public bool HasBatterySimulator() => IntVar("HasBatterySimulator") != 0;

        public int GetBatteryVoltage() => _batteryVoltage;

        public bool GetBatteryOn() => _batteryOn;

        public void TurnBatSimOn(bool bFlag, int Voltage)
        {
            Log($"TurnBatSimOn {bFlag} {Voltage} V");
            _batteryOn = bFlag;
            _batteryVoltage = Voltage;
        }

        public int GetNumCurrents() => _numCurrents;

        public int GetNumVoltages() => IntVar("NumVoltages");

        public bool RequestNumCurrents(int NumCurrentsToRequest)
        {
            _numCurrents = NumCurrentsToRequest;
            return true;
        }

        public bool IsVariableVoltageThresholdEnabled(int BinNdx) => false;

        public void EnableOpenCircuitAlarm(bool bEnable) => Log("EnableOpenCircuitAlarm " + bEnable);

        public void EnableDeviationAlarm(bool bEnable) => Log("EnableDeviationAlarm " + bEnable);

        public bool IsIRIGModeEnabled() => IntVar("IRIGMode") != 0;

        public int PushIrigState(int NumSecondsToAdd)
        {
            Log($"PushIrigState +{NumSecondsToAdd} s");
            return NumSecondsToAdd;
        }

        public void ResetPhase() => Log("ResetPhase");

        public void ConcatWriteData(bool bFlag) => Log("ConcatWriteData " + bFlag);

        public void PushWaitMsState(int WaitMs)
        {
            Log($"PushWaitMsState {WaitMs} ms");
            lock (_pushedWaitsMs)
                _pushedWaitsMs.Add(WaitMs);
        }

        public void PushWaitContactState(int WaitMs)
        {
            Log($"PushWaitContactState {WaitMs} ms");
            lock (_pushedWaitsMs)
                _pushedWaitsMs.Add(WaitMs);
        }

        /// <summary>
        /// The applied waits whose time has not yet passed; a closed monitor or a simulated
        /// contact ends them.
        /// </summary>
        public int QueryEventCount()
        {
            if (MonitorClosed || SimulatedContact)
                return 0;
            lock (_pushedWaitsMs)
            {
                double elapsedMs = (DateTime.Now - _appliedAt).TotalMilliseconds;
                int endMs = 0;
                return _appliedWaitsMs.Count(w => (endMs += w) > elapsedMs);
            }
        }

        public void DoGetPresentValues() => Log("DoGetPresentValues");

        public void SetIntVar(string tag, int value) => Vars[tag] = value.ToString(CultureInfo.InvariantCulture);

        public void SetFloatVar(string tag, float value) => Vars[tag] = value.ToString(CultureInfo.InvariantCulture);

        public void SetStringVar(string tag, string value) => Vars[tag] = value;

        public int GetIntVar(string tag) => IntVar(tag);

        public float GetFloatVar(string tag) => FloatVar(tag);

        public string GetStringVar(string tag) => Vars.TryGetValue(tag, out string v) ? v : "";

        /// <summary>
        /// CT values from the CT_* variables; no PT is set.
        /// </summary>
        public void GetActiveCTPTSettings(ref float fPriI, ref float fSecI, ref bool bPriEnabledI, ref float fPriV, ref float fSecV, ref bool bPriEnabledV)
        {
            fPriI = FloatVar("CT_PrimaryI");
            fSecI = FloatVar("CT_SecondaryI");
            bPriEnabledI = IntVar("CT_PrimaryEnabledI") != 0;
            fPriV = 1f;
            fSecV = 1f;
            bPriEnabledV = false;
        }

        public int GetCurveList(string curveTypes) => Curves.Count;

        public string GetCurveInfo(int curveInfoNdx) => Curves.Keys.ElementAt(curveInfoNdx);

        /// <summary>
        /// Points of the named curve at multiples of pickup from 1.1 to 20, as consecutive X, Y
        /// pairs of little-endian 32-bit floats; empty for an unknown curve.
        /// </summary>
        public byte[] GetCurvePoints(string curveType, string manuf, string model, string curveName, float fTdm, string varPrefix, float fXScale, string extraParams)
        {
            var points = new List<byte>();
            if (Curves.TryGetValue(string.Join("|", curveType, manuf, model, curveName), out var time))
            {
                for (double m = 1.1; m <= 20.0001; m += (m < 2 ? 0.1 : m < 5 ? 0.5 : 1.0))
                {
                    points.AddRange(BitConverter.GetBytes((float)(m * fXScale)));
                    points.AddRange(BitConverter.GetBytes((float)time(m, fTdm)));
                }
            }
            return points.ToArray();
        }

        private static void Save(SavedWindowData data, string window, string InstanceID, string NPData, string ResultsData, string NPScript, string ResScript, string TestType, int TestPassFail, string TestName, string TestSubformList)
        {
            data.InstanceID = InstanceID;
            data.NPData = NPData;
            data.ResultsData = ResultsData;
            data.NPScript = NPScript;
            data.ResScript = ResScript;
            Log($"{window}_Save id {InstanceID}, type '{TestType}', pass/fail {TestPassFail}, name '{TestName}', subforms '{TestSubformList}', {NPData.Length}+{ResultsData.Length} chars of data, {NPScript.Length}+{ResScript.Length} chars of script");
        }

        public void LineDiff_OnWindowHidden() => Log("LineDiff_OnWindowHidden");

        public void LineDiff_Save(string InstanceID, string NPData, string ResultsData, string NPScript, string ResScript, string TestType, int TestPassFail, string TestName, string TestSubformList)
        {
            Save(LineDiff, "LineDiff", InstanceID, NPData, ResultsData, NPScript, ResScript, TestType, TestPassFail, TestName, TestSubformList);
        }

        public bool LineDiff_AddToScript(string InstanceID, string TestType, string ScriptToAdd)
        {
            Log($"LineDiff_AddToScript id {InstanceID}, type '{TestType}': {ScriptToAdd}");
            return true;
        }

        public void LineDiff_RunTestScript(string InstanceID, string TestType) => Log($"LineDiff_RunTestScript id {InstanceID}, type '{TestType}'");

        public string LineDiff_GetTestName(string InstanceID, string TestType) => TestType;

        public string LineDiff_OnStartEndTest(string InstanceID, string TestType, bool bStart)
        {
            Log($"LineDiff_OnStartEndTest id {InstanceID}, type '{TestType}', {(bStart ? "start" : "end")}");
            return "";
        }

        public void RelaySettings_OnWindowHidden() => Log("RelaySettings_OnWindowHidden");

        public void TemplateLibrary_OnWindowHidden(string selectedTemplatePath) => Log($"TemplateLibrary_OnWindowHidden '{selectedTemplatePath}'");

        public void ALLERIA_OnWindowHidden() => Log("ALLERIA_OnWindowHidden");

        public void ALLERIA_Save(string InstanceID, string NPData, string ResultsData, string NPScript, string ResScript, string TestType, int TestPassFail, string TestName, string TestSubformList)
        {
            Save(ALLERIA, "ALLERIA", InstanceID, NPData, ResultsData, NPScript, ResScript, TestType, TestPassFail, TestName, TestSubformList);
        }

        public bool ALLERIA_AddToScript(string InstanceID, string TestType, string ScriptToAdd)
        {
            Log($"ALLERIA_AddToScript id {InstanceID}, type '{TestType}': {ScriptToAdd}");
            return true;
        }

        public void ALLERIA_RunTestScript(string InstanceID, string TestType) => Log($"ALLERIA_RunTestScript id {InstanceID}, type '{TestType}'");

        public string ALLERIA_GetTestName(string InstanceID, string TestType) => TestType;

        public string ALLERIA_OnStartEndTest(string InstanceID, string TestType, bool bStart)
        {
            Log($"ALLERIA_OnStartEndTest id {InstanceID}, type '{TestType}', {(bStart ? "start" : "end")}");
            return "";
        }

        public void PdbTableEditor_OnWindowHidden(string Script) => Log("PdbTableEditor_OnWindowHidden, script:" + Environment.NewLine + Script);
    }
}
