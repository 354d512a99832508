/*
 * Declares a WCF service contract for app-side operations: shutdown, closing the client and
 * liveness, then showing, loading, setting values on and saving scripts for the Line Diff, relay
 * settings, template library, ALLERIA and table editor windows.
 */
using System.ServiceModel;

namespace RtmsApp
{
    /// <summary>
    /// SessionMode.Allowed lets this contract run over bindings with or without sessions.
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Allowed)]
    public interface IRtmsAppInterface
    {
        [OperationContract]
        void ShutdownApp();
        [OperationContract]
        void CloseRTMSClient();
        [OperationContract]
        bool IsAlive();

        [OperationContract]
        void LineDiff_ShowWindow(string RetestMode, string TestType);
        [OperationContract]
        void LineDiff_SetStatusText(string Text);
        [OperationContract]
        void LineDiff_LoadData(string InstanceID, string NPData, string ResultsData);
        /// <summary>
        /// Takes a command key and five argument strings, the same shape as
        /// BaseRTMSTestScriptHandler.SetSetting, whose bool reports only whether the key is
        /// registered.
        /// </summary>
        [OperationContract]
        bool LineDiff_SetSetting(string Cmd, string Arg1, string Arg2, string Arg3, string Arg4, string Arg5);
        [OperationContract]
        void LineDiff_PostScriptSaveForRTMS(string TestType);

        [OperationContract]
        void RelaySettings_ShowWindow(string CsvFileName);

        [OperationContract]
        void TemplateLibrary_ShowWindow(string InstalledPath, string UserPath);
        [OperationContract]
        void TemplateLibrary_ClearLists();

        /// <summary>
        /// The ALLERIA operations repeat the Line Diff group's signatures one for one under a
        /// different prefix.
        /// </summary>
        [OperationContract]
        void ALLERIA_ShowWindow(string RetestMode, string TestType);
        [OperationContract]
        void ALLERIA_SetStatusText(string Text);
        [OperationContract]
        void ALLERIA_LoadData(string InstanceID, string NPData, string ResultsData);
        [OperationContract]
        bool ALLERIA_SetSetting(string Cmd, string Arg1, string Arg2, string Arg3, string Arg4, string Arg5);
        [OperationContract]
        void ALLERIA_PostScriptSaveForRTMS(string TestType);

        [OperationContract]
        void PdbTableEditor_ShowWindow(string Script);
    }
}
