/*
 * Handles proxy status, settings and connections over the pipe. Queries that need a reply use
 * AsyncPipeManager, and Connect must be awaited before QueryAndGetResult; one-way commands use the
 * synchronous PipeManager's Notify. Each call builds its own manager, so nothing is shared between
 * calls. Connect and disconnect requests are sent as hand-built JSON holding an action name and a
 * detail object, not as an action name plus a model.
 */
using StorageService.UICore.Comm;
using StorageService.UICore.Models;
using StorageService.UICore.Services.Interface;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;

namespace Services.PipeService
{
    public class ProxyPipeService : IProxyPipeService
    {
        public async Task<Models.ProxyUsageModel> GetProxyUsageModel()
        {
            var pm = new AsyncPipeManager();
            await pm.Connect();
            var usageInfo = await pm.QueryAndGetResult<Models.ProxyUsageModel>("getProxyUsageInfo");
            // A missing reply becomes an empty model, so callers never get null from this method.
            if (usageInfo != null)
            {
                return usageInfo;
            }

            return new Models.ProxyUsageModel();
        }

        public void RestartExplorer()
        {
            var pipeManager = new PipeManager();
            pipeManager.Notify<object>("restartExplorer", null);
        }

        public void DisConnectProxy(bool isFromSystemProxy)
        {
            var pm = new PipeManager();
            // Built as one message; with isFromSystemProxy true it serializes to
            // {"action":"disconnectProxy","detail":{"fromSystemProxy":true}} and goes through the
            // single-string Notify overload.
            var data = new
            {
                action = "disconnectProxy",
                detail = new
                {
                    fromSystemProxy = isFromSystemProxy
                }
            };

            var options = new JsonSerializerOptions();
            var sendMsg = JsonSerializer.Serialize(data, options);
            pm.Notify(sendMsg);
        }

        public async Task<SystemProxyModel> GetSystemProxyInfo()
        {
            var pm = new AsyncPipeManager();
            await pm.Connect();
            var result = await pm.QueryAndGetResult<SystemProxyModel>("getSystemProxyInfo");
            // Returned without a null check, unlike GetProxyUsageModel.
            return result;
        }

        public async Task<ConnectProxyResultModel> ConnectSystemProxy(string username, string password)
        {
            var pm = new AsyncPipeManager();
            await pm.Connect();
            var data = new Dictionary<string, object>
            {
                { "action", "connectSystemProxy" },
            };
            // Credentials are sent only when both are non-null; otherwise the message is just
            // {"action":"connectSystemProxy"}.
            if (username != null && password != null)
            {
                data.Add("detail", new Dictionary<string, object>
                {
                    { "username", username },
                    { "password", password },
                });
            }
            var options = new JsonSerializerOptions();
            var sendMsg = JsonSerializer.Serialize(data, options);
            var resultJson = await pm.QueryAndGetResult(sendMsg);
            // A null reply yields null. A reply must contain "result" and a boolean
            // "useInputAuthInfo", or GetProperty/GetBoolean throws; a JSON null "result" becomes
            // "connect_failed".
            if (resultJson != null)
            {
                // 解析 JSON 字符串
                using var document = JsonDocument.Parse(resultJson);

                // 创建模型并填充数据
                var result = new ConnectProxyResultModel
                {
                    Status =  document.RootElement.GetProperty("result").GetString() ?? "connect_failed",
                    UseInputAuthInfo = document.RootElement.GetProperty("useInputAuthInfo").GetBoolean()
                };
                return result;
            }
            return null;
        }
        public void ApplyProxy()
        {
            var pipeManager = new PipeManager();
            pipeManager.Notify<object>("applyProxy", null);
        }

        public async Task<ConnectSettingModel> GetProxySetting()
        {
            var pm = new AsyncPipeManager();
            await pm.Connect();
            var result = await pm.QueryAndGetResult<ConnectSettingModel>("getProxySetting");
            return result;
        }

        public async Task<string> ConnectManualProxy(string type, string server, string port, string user, string pwd)
        {
            var data = new Dictionary<string, object>();
            data.Add("action", "connectManualProxy");
            data.Add("detail", new Dictionary<string, object>());

            var detail = data["detail"] as Dictionary<string, object>;
            detail["proxyType"] = type;
            detail["serverIp"] = server;
            detail["serverPort"] = port;
            detail["userId"] = user;
            detail["password"] = pwd;
            // Both flags are strings, not JSON booleans, so the detail reads
            // "fromManualProxy":"true"; the port also stays a string such as "8080".
            detail["fromManualProxy"] = "true";
            detail["fromSystemProxy"] = "false";
            var options = new JsonSerializerOptions();
            var proxySettingJson = JsonSerializer.Serialize(data, options);
            // The connection opens only after the message is built, and the raw reply string is
            // returned unparsed.
            var pm = new AsyncPipeManager();
            await pm.Connect();
            return await pm.QueryAndGetResult(proxySettingJson);
        }
    }
}
