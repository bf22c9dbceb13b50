/*
 * Declares synchronous setting calls; GetFileNotiSetting may return null, while GetInfoSetting's
 * return type is non-nullable.
 */
using global::Models;

namespace StorageService.UICore.Services.Interface;
public interface ISettingPipeService {
    bool GetUpgradeStatus();
    void UpgradeLastestVersion();
    InfoSettingModel GetInfoSetting();
    FileInfoSettingModel? GetFileNotiSetting();
    void SetFileNotiSetting(FileInfoSettingModel data);
    void OpenDriveSettingsPage();
}
