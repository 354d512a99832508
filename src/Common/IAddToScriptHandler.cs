/*
 * Contract for receiving an add-to-script request identified by a command key string.
 */
namespace RtmsApp.Common
{
    public interface IAddToScriptHandler
    {
        void AddToScript(string AddToScriptCmdKey);
    }
}
