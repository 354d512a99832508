/*
 * Declares a WCF service contract whose operations cover tag commands and typed variables, abort,
 * running and simulated-contact flags, per-phase vector setup and application, timer and monitor
 * input, configuration and current ranges, the battery simulator, IRIG and queued wait states,
 * curve data, and window events for Line Diff, relay settings, template library, ALLERIA and the
 * table editor. No operation is marked one-way, so under WCF's default every call, the void ones
 * included, waits for the service's reply.
 */
using System.ServiceModel;

namespace RtmsApp
{
    [ServiceContract(SessionMode =SessionMode.Allowed)]
    public interface IRtmsDriverInterface
    {
        [OperationContract]
        void CreateCallbackInterface(string pipeUri);
        [OperationContract]
        bool IsAlive();
        /// <summary>
        /// In WCF the default of -1 for formId is not part of the contract, so a generated client
        /// proxy may require callers to pass it explicitly.
        /// </summary>
        [OperationContract]
        string RunTagCmd(string tags, string cmd, int formId = -1);
        [OperationContract]
        void LogMsg(string msg);
        /// <summary>
        /// Abort, running and simulated-contact states appear as separate get, set and clear
        /// operations because OperationContract applies only to methods, not to properties.
        /// </summary>
        [OperationContract]
        bool IsAborted();
        [OperationContract]
        void Abort();
        [OperationContract]
        void ClearAbort();
        [OperationContract]
        bool IsTestRunning();
        [OperationContract]
        void SetTestRunning(bool bRunning);
        [OperationContract]
        bool IsSimulatedContact();
        [OperationContract]
        void ClearSimulatedContact();
        [OperationContract]
        void SimulateContact();

        /// <summary>
        /// Vectors go across one phase per call, each as a magnitude, angle, frequency and on flag,
        /// with a bool result for that phase; the voltage operation keeps the parameter name fAmps.
        /// </summary>
        [OperationContract]
        bool InitCurrentVector(short PhaseNdx, float fAmps, float fDegrees, float fHertz, bool bOn);
        [OperationContract]
        bool InitVoltageVector(short PhaseNdx, float fAmps, float fDegrees, float fHertz, bool bOn);
        [OperationContract]
        void SendExecuteCommand(bool bHandshake, int SleepAfterExecuteMs);
        [OperationContract]
        bool GetUseQueuedTimerReset();
        [OperationContract]
        void SetUseQueuedTimerReset(bool bUseQueuedTimerReset);
        [OperationContract]
        bool ApplyVectors();
        [OperationContract]
        void ApplyVectorsEx(bool bExecute);
        /// <summary>
        /// Unlike IDriver.ApplyVectorsAndCheckPointsForClosure, which takes prefault and fault
        /// vector arrays, this operation takes no vectors: only pulse and dwell times in ms and
        /// whether to stop on contact closure.
        /// </summary>
        [OperationContract]
        bool ApplyVectorsAndCheckPointForClosure(
            float fPulseMilliseconds,
            float fDwellMillis,
            bool bExitOnClose);

        [OperationContract]
        void SaveAsPrefault();
        [OperationContract]
        void StartTimerOnApply(bool bStartTimer);
        [OperationContract]
        void StopTimerOnApply(bool bStopTimer);
        [OperationContract]
        float GetTimeSeconds();
        [OperationContract]
        bool QuickGetMonitor();
        [OperationContract]
        void ResetTimer();
        /// <summary>
        /// Same parameter list as the scalar IDriver.ConfigureMonitor overload, with the input
        /// number named Input here.
        /// </summary>
        [OperationContract]
        void ConfigureMonitor(int Input, bool bVoltageMode, bool bNormClosed, bool bHornEnabled, bool bLatched, int VoltageThreshold, int Debounce);
        /// <summary>
        /// Takes no arguments; the current count and per-channel ranges that IDriver.Configure
        /// accepts are separate operations here, RequestNumCurrents and SetCurrentRange.
        /// </summary>
        [OperationContract]
        void Configure();
        [OperationContract]
        void SetLatchAndInputPost(int nLatchMonitor, int nInputPost);
        [OperationContract]
        void SetCurrentRange(int chanNum, float fAmp);
        [OperationContract]
        void AllOff();
        /// <summary>
        /// AllOffWithIRIG and PushIrigState take a number of seconds to add, while IDriver's
        /// AllOffWithIRIG and PushIrigIfEnabled take none.
        /// </summary>
        [OperationContract]
        void AllOffWithIRIG(int NumSecondsToAdd);
        [OperationContract]
        bool HasBatterySimulator();
        [OperationContract]
        int GetBatteryVoltage();
        [OperationContract]
        bool GetBatteryOn();
        [OperationContract]
        void TurnBatSimOn(bool bFlag, int Voltage);
        [OperationContract]
        int GetNumCurrents();
        [OperationContract]
        int GetNumVoltages();
        [OperationContract]
        bool RequestNumCurrents(int NumCurrentsToRequest);
        [OperationContract]
        bool IsVariableVoltageThresholdEnabled(int BinNdx);
        [OperationContract]
        void EnableOpenCircuitAlarm(bool bEnable);
        [OperationContract]
        void EnableDeviationAlarm(bool bEnable);
        [OperationContract]
        bool IsIRIGModeEnabled();
        [OperationContract]
        int PushIrigState(int NumSecondsToAdd);
        [OperationContract]
        void ResetPhase();
        [OperationContract]
        void ConcatWriteData(bool bFlag);
        [OperationContract]
        void PushWaitMsState(int WaitMs);
        [OperationContract]
        void PushWaitContactState(int WaitMs);
        [OperationContract]
        int QueryEventCount();
        [OperationContract]
        void DoGetPresentValues();
        [OperationContract]
        void SetIntVar(string tag, int value);
        [OperationContract]
        void SetFloatVar(string tag, float value);
        [OperationContract]
        void SetStringVar(string tag, string value);
        [OperationContract]
        int GetIntVar(string tag);
        [OperationContract]
        float GetFloatVar(string tag);
        [OperationContract]
        string GetStringVar(string tag);
        /// <summary>
        /// WCF sends ref parameters with the request and returns their updated values in the reply,
        /// so all six current and voltage ratio values come back in one call.
        /// </summary>
        [OperationContract]
        void GetActiveCTPTSettings(
            ref float fPriI,
            ref float fSecI,
            ref bool bPriEnabledI,
            ref float fPriV,
            ref float fSecV,
            ref bool bPriEnabledV);
        /// <summary>
        /// GetCurveList returns only an int and GetCurveInfo returns one string per int index, so
        /// curve details are fetched one call at a time.
        /// </summary>
        [OperationContract]
        int GetCurveList(string curveTypes);
        [OperationContract]
        string GetCurveInfo(int curveInfoNdx);
        /// <summary>
        /// Curve points come back as a raw byte array, while IDriver.ALLERIA_LoadCurveData hands
        /// each X and Y value to an Action&lt;double, double&gt;.
        /// </summary>
        [OperationContract]
        byte[] GetCurvePoints(string curveType, string manuf, string model, string curveName, float fTdm, string varPrefix, float fXScale, string extraParams);

        [OperationContract]
        void LineDiff_OnWindowHidden();
        /// <summary>
        /// The pass/fail result travels as an int here, whereas IDriver.LineDiff_SaveData takes a
        /// PassFailTypes value; the subform list is a single string.
        /// </summary>
        [OperationContract]
        void LineDiff_Save(string InstanceID, string NPData, string ResultsData, string NPScript, string ResScript, string TestType, int TestPassFail, string TestName, string TestSubformList);
        [OperationContract]
        bool LineDiff_AddToScript(string InstanceID, string TestType, string ScriptToAdd);
        [OperationContract]
        void LineDiff_RunTestScript(string InstanceID, string TestType);
        [OperationContract]
        string LineDiff_GetTestName(string InstanceID, string TestType);
        /// <summary>
        /// One operation serves both test start and test end, chosen by bStart, and returns a
        /// string.
        /// </summary>
        [OperationContract]
        string LineDiff_OnStartEndTest(string InstanceID, string TestType, bool bStart);

        [OperationContract]
        void RelaySettings_OnWindowHidden();

        [OperationContract]
        void TemplateLibrary_OnWindowHidden(string selectedTemplatePath);

        [OperationContract]
        void ALLERIA_OnWindowHidden();
        /// <summary>
        /// The ALLERIA operations repeat the Line Diff group's signatures one for one, including
        /// the int pass/fail value and the combined start/end call.
        /// </summary>
        [OperationContract]
        void ALLERIA_Save(string InstanceID, string NPData, string ResultsData, string NPScript, string ResScript, string TestType, int TestPassFail, string TestName, string TestSubformList);
        [OperationContract]
        bool ALLERIA_AddToScript(string InstanceID, string TestType, string ScriptToAdd);
        [OperationContract]
        void ALLERIA_RunTestScript(string InstanceID, string TestType);
        [OperationContract]
        string ALLERIA_GetTestName(string InstanceID, string TestType);
        [OperationContract]
        string ALLERIA_OnStartEndTest(string InstanceID, string TestType, bool bStart);

        [OperationContract]
        void PdbTableEditor_OnWindowHidden(string Script);
    }
}
