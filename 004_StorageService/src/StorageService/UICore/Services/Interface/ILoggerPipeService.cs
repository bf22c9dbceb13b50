/*
 * Declares a synchronous getter that returns the device ID as a string.
 */
namespace StorageService.UICore.Services.Interface;

public interface ILoggerPipeService {
    string GetDeviceID();
}
