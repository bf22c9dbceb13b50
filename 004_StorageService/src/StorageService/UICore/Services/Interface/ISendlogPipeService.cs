/*
 * Declares synchronous log actions; AdjustLogLevel takes a trace-or-not flag.
 */
namespace StorageService.UICore.Services.Interface;

public interface ISendlogPipeService {
    void AdjustLogLevel(bool isTrace);
    bool CheckExplorerActive();
    void SendLog();
    void SupportMsg();
}
