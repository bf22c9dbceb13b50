/*
 * Sends tray menu requests to another process over a named pipe. Every method builds its own
 * AsyncPipeManager and awaits Connect before sending, so no connection or state is shared between
 * calls and each request makes a fresh connection. Most methods pass a bare action name to
 * Notify<object> and return nothing. GetIsUseDrive and SetUseVirtualDrive instead send a
 * PipeMessageModel with Detail set to true through QueryAndGetResult and hand the reply to the
 * caller. Exceptions from Connect or from the send are not caught here, so they fault the returned
 * task.
 */
using StorageService.UICore.Comm;
using StorageService.UICore.Models;
using StorageService.UICore.Services.Interface;

namespace Services.PipeService
{
    public class TrayHomePipeService : ITrayHomePipeService
    {
        public async Task GotoContact()
        {
            // A new manager is created for each call, and the same connect-then-send pattern
            // repeats in every method below.
            var pm = new AsyncPipeManager();
            await pm.Connect();

            // Only the action name is passed, and nothing is read back.
            await pm.Notify<object>("gotoContact");
        }

        public async Task GotoRecycle()
        {
            var pm = new AsyncPipeManager();
            await pm.Connect();

            await pm.Notify<object>("gotoRecycle");
        }

        public async Task GotoWeb()
        {
            var pm = new AsyncPipeManager();
            await pm.Connect();

            await pm.Notify<object>("gotoWeb");
        }

        public async Task Logout()
        {
            var pm = new AsyncPipeManager();
            await pm.Connect();

            await pm.Notify<object>("logout");
        }

        public async Task LogPerformance()
        {
            var pm = new AsyncPipeManager();
            await pm.Connect();

            await pm.Notify<object>("logPerformance");
        }

        public async Task OpenGeneralTestDialog()
        {
            var pm = new AsyncPipeManager();
            await pm.Connect();

            await pm.Notify<object>("openGeneralTestDialog");
        }

        public async Task OpenLoginDialog()
        {
            var pm = new AsyncPipeManager();
            await pm.Connect();

            await pm.Notify<object>("openLoginDialog");
        }

        public async Task OpenNoticeDialog()
        {
            var pm = new AsyncPipeManager();
            await pm.Connect();

            await pm.Notify<object>("openNoticeDialog");
        }

        public async Task OpenPCExplorerDialog()
        {
            var pm = new AsyncPipeManager();
            await pm.Connect();

            await pm.Notify<object>("openPCExplorerDialog");
        }

        public async Task OpenSettingsDialog()
        {
            var pm = new AsyncPipeManager();
            await pm.Connect();

            await pm.Notify<object>("openSettingsDialog");
        }

        public async Task OpenVersionInformationDialog()
        {
            var pm = new AsyncPipeManager();
            await pm.Connect();

            await pm.Notify<object>("openVersionInformationDialog");
        }

        public async Task PauseSync()
        {
            var pm = new AsyncPipeManager();
            await pm.Connect();

            await pm.Notify<object>("pauseSync");
        }

        public async Task QuitProgram()
        {
            var pm = new AsyncPipeManager();
            await pm.Connect();

            await pm.Notify<object>("quitProgram");
        }

        public async Task RefreshTraySettingContextMenu()
        {
            var pm = new AsyncPipeManager();
            await pm.Connect();

            await pm.Notify<object>("refreshTraySettingContextMenu");
        }

        public async Task ReportError()
        {
            var pm = new AsyncPipeManager();
            await pm.Connect();

            await pm.Notify<object>("reportError");
        }

        public async Task ResumeSync()
        {
            var pm = new AsyncPipeManager();
            await pm.Connect();

            await pm.Notify<object>("resumeSync");
        }

        /// <summary>
        /// Unlike the notify methods, this awaits a reply and returns the reply message as
        /// received.
        /// </summary>
        public async Task<PipeMessageModel> GetIsUseDrive()
        {
            var pipeMgr = new AsyncPipeManager();
            await pipeMgr.Connect();

            // Action names the request; Detail is true in both queries of this class.
            var msg = new PipeMessageModel
            {
                Action = "getIsUseDrive",
                Detail = true,
            };

            return await pipeMgr.QueryAndGetResult(msg);
        }

        /// <summary>
        /// This is sent the same way as GetIsUseDrive: a query whose reply message goes back to the
        /// caller.
        /// </summary>
        public async Task<PipeMessageModel> SetUseVirtualDrive()
        {
            var pipeMgr = new AsyncPipeManager();
            await pipeMgr.Connect();

            var msg = new PipeMessageModel
            {
                Action = "setUseVirtualDrive",
                Detail = true,
            };

            return await pipeMgr.QueryAndGetResult(msg);
        }
    }
}
