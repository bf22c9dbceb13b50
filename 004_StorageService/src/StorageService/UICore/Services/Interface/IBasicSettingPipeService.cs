/*
 * Declares basic-setting operations, all asynchronous except RestartExplorer; the toggles take
 * bool?, and only SetUseVirtualDrive returns a result.
 */
namespace StorageService.UICore.Services.Interface;

public interface IBasicSettingPipeService {
    Task InitBaseConfig();
    Task GetLogInList();
    Task KickOutOther(string clientKey);
    Task SetAutoLogin(bool? value);
    Task SetAutoStartUp(bool? value);
    Task SetAutoLogout(bool? value);
    Task<bool> SetUseVirtualDrive(bool? value);
    void RestartExplorer();
    Task UpdateVirtualDrive(string driveName, string driveLetter);
}
