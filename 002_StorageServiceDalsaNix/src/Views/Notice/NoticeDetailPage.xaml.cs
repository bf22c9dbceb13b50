/*
 * Hosts a WebView2 browser that shows the notice detail content of NoticeViewModel. The
 * constructor starts InitializeWebView without awaiting it, so the browser environment is built
 * after construction returns. That environment gets proxy arguments chosen from ProxyService and a
 * user data folder under LocalApplicationData. Only after the environment is in place is the
 * browser's Source bound to NoticeDetailContent. Each completed navigation injects scrollbar
 * styles. When a proxy is used, basic-auth challenges from the proxy's host are answered with the
 * proxy credentials.
 */
using Microsoft.Web.WebView2.Core;
using CalriRen.NLogger;
using StorageService.UICore;
using StorageService.UICore.Services;
using StorageService.UICore.ViewModels;
using System;
using System.IO;
using System.Security.Policy;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.TextFormatting;

namespace StorageService.DalsaNix.Views.Notice
{
    /// <summary>
    /// NoticeDetailPage.xaml 的互動邏輯
    /// </summary>
    public partial class NoticeDetailPage : Page
    {
        private ILoggerService _loggerService;
        /// <summary>
        /// Resolved from the default container as a field initializer, so it is available before
        /// the constructor body runs and InitializeWebView reads it.
        /// </summary>
        private ProxyService _proxyService = CommunityToolkit.Mvvm.DependencyInjection.Ioc.Default.GetRequiredService<ProxyService>();

        public NoticeDetailPage(ILoggerService loggerService)
        {
            _loggerService = loggerService;
            InitializeComponent();
            // Not awaited; InitializeWebView catches and logs its own exceptions, so a failure
            // leaves the page without a working browser instead of failing construction.
            InitializeWebView();
            DataContext = CommunityToolkit.Mvvm.DependencyInjection.Ioc.Default.GetRequiredService<NoticeViewModel>();
        }

        private void OnClose(object sender, RoutedEventArgs e)
        {
            // Hides instead of closing, so the window object stays alive and can be shown again;
            // the null check covers a page not hosted in a window.
            Window.GetWindow(this)?.Hide();
        }

        private async void WebView_NavigationCompleted(object sender, Microsoft.Web.WebView2.Core.CoreWebView2NavigationCompletedEventArgs e)
        {
            // CoreWebView2 is null until EnsureCoreWebView2Async has completed, and the script can
            // only run on a created core.
            if (webView.CoreWebView2 != null)
            {
                // Both body and html scrollbars are styled because which element scrolls depends
                // on the loaded page's layout. The script runs on every completed navigation, so
                // each loaded document gets its own style element.
                string customScrollbarStyle = @"
                    var style = document.createElement('style');
                    style.innerHTML = `
                        body::-webkit-scrollbar { 
                            width: 12px; 
                            background-color: #ffffff; 
                        }
                        body::-webkit-scrollbar-track { 
                            background-color: #ffffff; 
                            border-radius: 8px; 
                        }
                        body::-webkit-scrollbar-thumb { 
                            background-color: rgba(32, 33, 36, 0.20); 
                            border-radius: 8px; 
                            border: 2px solid #ffffff; 
                        }
                        body::-webkit-scrollbar-thumb:hover { 
                            background-color: rgba(32, 33, 36, 0.35); 
                        }
                        body::-webkit-scrollbar-corner { 
                            background-color: #ffffff; 
                        }
                        html::-webkit-scrollbar { 
                            width: 12px; 
                            background-color: #ffffff; 
                        }
                        html::-webkit-scrollbar-track { 
                            background-color: #ffffff; 
                            border-radius: 8px; 
                        }
                        html::-webkit-scrollbar-thumb { 
                            background-color: rgba(32, 33, 36, 0.20); 
                            border-radius: 8px; 
                            border: 2px solid #ffffff; 
                        }
                        html::-webkit-scrollbar-thumb:hover { 
                            background-color: rgba(32, 33, 36, 0.35); 
                        }
                        html::-webkit-scrollbar-corner { 
                            background-color: #ffffff; 
                        }
                    `;
                    document.head.appendChild(style);
                ";
                await webView.CoreWebView2.ExecuteScriptAsync(customScrollbarStyle);
            }
        }

        private async Task InitializeWebView()
        {
            try
            {

                // The last argument turns off single sign-on with the operating system's primary
                // account; the browser arguments are filled in below.
                var options = new CoreWebView2EnvironmentOptions(null, null, null, false);

                // A proxy is used only when it is both switched on and valid. For example, server
                // "host" and port 8080 give "--proxy-server=host:8080". Otherwise
                // "--no-proxy-server" forces direct connections, so any system proxy setting is
                // ignored.
                bool useProxy = _proxyService.IsUsingProxy() && _proxyService.IsProxyValid();
                if (useProxy) options.AdditionalBrowserArguments = "--proxy-server=" + _proxyService.GetProxyServer() + ":" + _proxyService.GetPort();
                else options.AdditionalBrowserArguments = "--no-proxy-server";
                // The embedded backslashes make this
                // LocalApplicationData\<AppName>\UserData\WPFWebview2, where the browser keeps its
                // profile data.
                var userDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), AppConfig.AppName + @"\UserData\WPFWebview2");
                var environment = await Microsoft.Web.WebView2.Core.CoreWebView2Environment.CreateAsync(null, userDir, options);

                // Ties the control to this environment, so the proxy arguments take effect; this
                // must happen before any Source is set.
                await webView.EnsureCoreWebView2Async(environment);

                // The credential handler is attached only in proxy mode, so without a proxy every
                // authentication prompt is left to the browser.
                if (useProxy) webView.CoreWebView2.BasicAuthenticationRequested += CoreWebView2_BasicAuthenticationRequested;
                webView.NavigationCompleted += WebView_NavigationCompleted;
                // Bound only now: a Source set before EnsureCoreWebView2Async would start the
                // browser without this environment, and that call would then throw.
                webView.SetBinding(Microsoft.Web.WebView2.Wpf.WebView2.SourceProperty, nameof(NoticeViewModel.NoticeDetailContent));
            }
            catch (Exception ex)
            {
                // Only the message is logged; the page stays up with no browser content.
                _loggerService.Error(ex.Message, false);
            }
        }

        /// <summary>
        /// Only the proxy's own challenge, whose Uri is the proxy server's, is answered with the proxy
        /// credentials; one from a site is left to the browser.
        /// </summary>
        private void CoreWebView2_BasicAuthenticationRequested(object? sender, CoreWebView2BasicAuthenticationRequestedEventArgs e)
        {
            // If the proxy setting is not an absolute URI, such as a bare host name without a
            // scheme, TryCreate fails and the challenge is left unanswered.
            if (!Uri.TryCreate(e.Uri, UriKind.Absolute, out var challenger)
                || !Uri.TryCreate(_proxyService.GetProxyServer(), UriKind.Absolute, out var proxy)
                || !string.Equals(challenger.Host, proxy.Host, StringComparison.OrdinalIgnoreCase)) return;
            //Username which is for proxy authentication
            e.Response.UserName = _proxyService.GetUsername();
            //Password which is for proxy authentication
            e.Response.Password = _proxyService.GetPassword();
        }
    }
}
