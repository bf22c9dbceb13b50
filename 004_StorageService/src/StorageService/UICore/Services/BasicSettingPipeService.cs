/*
 * Sends basic-setting commands from the UI to another process over a pipe, opening a fresh
 * connection for each call. Each async method creates an AsyncPipeManager, awaits Connect, then
 * sends a named action with an optional payload. Most calls are notifications that expect no
 * answer, while SetUseVirtualDrive waits for a reply and reads its Detail as the result.
 * RestartExplorer instead uses the synchronous PipeManager and calls Notify without a separate
 * Connect step.
 */
using StorageService.UICore.Comm;
using StorageService.UICore.Models;
using StorageService.UICore.Models.Settings;
using StorageService.UICore.Services.Interface;

namespace StorageService.UICore.Services
{
    public class BasicSettingPipeService : IBasicSettingPipeService
    {
        public async Task InitBaseConfig()
        {
            var pm = new AsyncPipeManager();
            await pm.Connect();
            await pm.Notify<object>("initBaseConfig", null);
        }

        public async Task GetLogInList()
        {
            var pm = new AsyncPipeManager();
            await pm.Connect();
            await pm.Notify<object>("getLogInList", null);
        }

        public async Task KickOutOther(string clientKey)
        {
            // A null or empty key sends nothing, and the returned task completes at once.
            if (string.IsNullOrEmpty(clientKey)) return;

            var pm = new AsyncPipeManager();
            await pm.Connect();
            await pm.Notify<object>("kickOutOther", clientKey);
        }

        public async Task SetAutoLogin(bool? value)
        {
            var pm = new AsyncPipeManager();
            await pm.Connect();
            // A null value is handed to Notify unchanged; no default is substituted here.
            await pm.Notify<object>("setAutoLogin", value);
        }

        public async Task SetAutoStartUp(bool? value)
        {
            var pm = new AsyncPipeManager();
            await pm.Connect();
            await pm.Notify<object>("setAutoStartUp", value);
        }

        public async Task SetAutoLogout(bool? value)
        {
            var pm = new AsyncPipeManager();
            await pm.Connect();
            await pm.Notify<object>("setAutoLogout", value);
        }

        public async Task<bool> SetUseVirtualDrive(bool? value)
        {
            var pm = new AsyncPipeManager();
            await pm.Connect();
            // Unlike the Notify calls, this one waits for a reply message.
            var result = await pm.QueryAndGetResult(new PipeMessageModel()
            {
                Action = "setUseVirtualDrive",
                Detail = value
            });
            // Only a reply whose Detail is the boxed bool true gives true; a null reply, a null
            // Detail, false, or a non-bool value such as the string "true" all give false.
            return result?.Detail is true;
        }

        public void RestartExplorer()
        {
            var pm = new PipeManager();
            pm.Notify<object>("restartExplorer", null);
        }

        public async Task UpdateVirtualDrive(string driveName, string driveLetter)
        {
            // Both the drive name and the letter must be non-empty; otherwise nothing is sent.
            if (string.IsNullOrEmpty(driveName) || string.IsNullOrEmpty(driveLetter))
                return;

            var pm = new AsyncPipeManager();
            await pm.Connect();
            await pm.Notify<object>("updateVirtualDrive", new VirtualDriveInfo(driveName, driveLetter));
        }
    }
}
