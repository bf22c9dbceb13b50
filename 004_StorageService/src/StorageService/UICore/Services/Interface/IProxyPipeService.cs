/*
 * Declares proxy operations: asynchronous reads of usage, system proxy info and settings, and
 * asynchronous connects that return a result model for the system proxy or a string for a manual
 * proxy. DisConnectProxy, ApplyProxy and RestartExplorer are synchronous.
 */
using global::Models;
using StorageService.UICore.Models;

namespace StorageService.UICore.Services.Interface;

public interface IProxyPipeService {
    Task<ProxyUsageModel> GetProxyUsageModel();
    void RestartExplorer();

    void DisConnectProxy(bool isFromSystemProxy);

    Task<SystemProxyModel> GetSystemProxyInfo();

    Task<ConnectProxyResultModel> ConnectSystemProxy(string username, string password);

    void ApplyProxy();
    Task<ConnectSettingModel> GetProxySetting();

    Task<string> ConnectManualProxy(string type, string server, string port, string user, string pwd);
}
