/*
 * Holds the proxy settings fetched from the pipe service and exposes them one field at a time,
 * adding a scheme to the server address where it lacks one. The constructor starts the fetch
 * without awaiting it, so until that completes the getters read a default ProxyUsageModel. Callers
 * that need current values can await GetProxyUsageModelAsync.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using Models;
using StorageService.UICore.Services.Interface;

namespace StorageService.UICore.Services
{
    public class ProxyService
    {
        private ProxyUsageModel _proxyUsageModel = new ProxyUsageModel();
        private IProxyPipeService _pipeService => Ioc.Default.GetRequiredService<IProxyPipeService>();
        public ProxyService()
        {
            // The task is discarded, so an exception from the fetch is not observed here.
            _ = GetProxyUsageModelAsync();
        }
        public async Task GetProxyUsageModelAsync()
        {
            _proxyUsageModel = await _pipeService.GetProxyUsageModel();
        }
        public bool IsProxyValid()
        {
            return _proxyUsageModel.IsProxyValid;
        }
        public bool IsUsingProxy()
        {
            return _proxyUsageModel.UsingProxy;
        }
        public string GetUsername()
        {
            return _proxyUsageModel.Username;
        }
        public string GetPassword()
        {
            return _proxyUsageModel.Password;
        }
        public string GetProxyServer()
        {
            string proxyServer = string.Empty;
            // Type is compared case-sensitively, and any type other than "HTTP/HTTPS" or "SOCKS"
            // gives an empty string.
            if (_proxyUsageModel.Type == "HTTP/HTTPS")
            {
                if ((_proxyUsageModel.Server.StartsWith(Uri.UriSchemeHttp + "://") || _proxyUsageModel.Server.StartsWith(Uri.UriSchemeHttp + "s://")) == false)
                    proxyServer = proxyServer + Uri.UriSchemeHttp + "://";
                proxyServer = proxyServer + _proxyUsageModel.Server;
            }
            else if (_proxyUsageModel.Type == "SOCKS")
            {
                if (_proxyUsageModel.Server.StartsWith("socks5://") == false)
                    proxyServer = proxyServer + "socks5://";
                proxyServer = proxyServer + _proxyUsageModel.Server;
            }
            return proxyServer;
        }
        public string GetPort()
        {
            return _proxyUsageModel.Port;
        }
    }
}
