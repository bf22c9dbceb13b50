/*
 * Reads and writes settings over the pipe with a fresh PipeManager per call. Getters run
 * synchronous queries and return the typed reply; setters and commands are one-way notifications.
 * GetInfoSetting and GetUpgradeStatus both deserialize into InfoSettingModel, but the latter reads
 * only its UpgradeStatus flag.
 */
using StorageService.UICore.Comm;
using StorageService.UICore.Properties;
using StorageService.UICore.Services.Interface;

namespace Services.PipeService
{
    public class SettingPipeService : ISettingPipeService
    {
        
        public Models.InfoSettingModel GetInfoSetting()
        { 
            var pipeManager = new PipeManager();
            // Returned as received, with no null fallback.
            return pipeManager.QueryAndGetResult<Models.InfoSettingModel>("getInfoSetting");
        }

        public bool GetUpgradeStatus()
        {
            var pipeManager = new PipeManager();
            var result = pipeManager.QueryAndGetResult<Models.InfoSettingModel>("getUpgradeStatus");
            // A missing reply is reported as false.
            return result?.UpgradeStatus ?? false;
        }

        public void UpgradeLastestVersion()
        {
            var pipeManager = new PipeManager();
            pipeManager.Notify<Models.InfoSettingModel>("upgradeLatestVersion", null);
        }

        public Models.FileInfoSettingModel GetFileNotiSetting()
        {
            var pipeManager = new PipeManager();
            return pipeManager.QueryAndGetResult<Models.FileInfoSettingModel>("getFileNotiSetting");
        }

        public void SetFileNotiSetting(Models.FileInfoSettingModel data)
        {
            var pipeManager = new PipeManager();
            // The whole model is sent, and no reply confirms the change.
            pipeManager.Notify("setFileNotiSetting", data);
        }

        public void OpenDriveSettingsPage()
        {
            var pipeManager = new PipeManager();
            pipeManager.Notify<object>("openDriveSettingsPage", null);
        }
    }
}
