/*
 * The view model behind the tray window shown while the user is logged out. Each command writes a
 * menu or tray event to the optional logger, then asks the pipe service to open a dialog or quit.
 * The help command instead opens a language-specific page through the shell. The constructor
 * builds the context menu from these same methods, so a menu click and a bound command follow the
 * same path.
 */
using System.Windows;
using System.Windows.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using CalriRen.NLogger;
using StorageService.UICore.Models;
using StorageService.UICore.Services.Interface;

namespace StorageService.UICore.ViewModels
{
    public partial class TrayWindowLoginControlViewModel : ObservableObject
    {
        /// <summary>
        /// Resolved on every access. If no logger is registered this is null, and each `?.` call
        /// skips logging without failing.
        /// </summary>
        private ILoggerService? _loggerService => Ioc.Default.GetService<ILoggerService>();

        public ObservableCollection<MenuItem> ContextMenuList { get; set; }

        /// <summary>
        /// `GetRequiredService` throws if the service is not registered, so every command needs the
        /// container to be set up before it runs.
        /// </summary>
        private ITrayHomePipeService _pipeService => Ioc.Default.GetRequiredService<ITrayHomePipeService>();

        [RelayCommand]
        private void OpenLoginWindow()
        {
            // The tray click and the context-menu item both open the login dialog but log
            // different keys, so the two entry points stay distinguishable.
            _loggerService?.NLOGEvent("tray", "profile", "logoutprofiletext");
            _pipeService.OpenLoginDialog();
        }

        [RelayCommand]
        private void OpenLoginWindowContext()
        {
            _loggerService?.NLOGEvent("menu", "menulist", "login");
            _pipeService.OpenLoginDialog();
        }

        [RelayCommand]
        private void OpenSettings()
        {
            _loggerService?.NLOGEvent("menu", "menulist", "settings");
            _pipeService.OpenSettingsDialog();
        }

        [RelayCommand]
        private void OpenNotice()
        {
            _loggerService?.NLOGEvent("menu", "menulist", "noti");
            _pipeService.OpenNoticeDialog();
        }

        /// <summary>
        /// 도움말 이동
        /// </summary>
        [RelayCommand]
        private void OpenHelpCenter()
        {
            _loggerService?.NLOGEvent("menu", "menulist", "help");

            string helpUrl = GetHelpUrl();

            // `UseShellExecute = true` lets the shell open the URL in its default handler; without
            // it, .NET would try to launch the URL as an executable.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
            {
                FileName = helpUrl,
                UseShellExecute = true
            });
        }

        /// <summary>
        /// 언어별 도움말 URL 반환
        /// </summary>
        private string GetHelpUrl()
        {
            var languageCode = AppConfig.AppLanguageCode;
            
            // Only ko-KR and ja-JP have their own pages. For example, zh-TW, en-US and any unknown
            // code all get the English page.
            return languageCode switch
            {
                "ko-KR" => "https://help.cloudsuite.example/ko/",
                "ja-JP" => "https://help.cloudsuite.example/ja/",
                "zh-CN" => "https://help.cloudsuite.example/en/",
                "zh-TW" => "https://help.cloudsuite.example/en/",
                "en-US" => "https://help.cloudsuite.example/en/",
                _ => "https://help.cloudsuite.example/en/"
            };
        }

        [RelayCommand]
        private void OpenVersionInformation()
        {
            _loggerService?.NLOGEvent("menu", "menulist", "version");
            _pipeService.OpenVersionInformationDialog();
        }

        [RelayCommand]
        private void QuitProgram()
        {
            _loggerService?.NLOGEvent("menu", "menulist", "quit");
            _pipeService.QuitProgram();
        }

        public TrayWindowLoginControlViewModel()
        {
            // List order is menu order. Headers are read from resources once here, so later
            // resource changes do not update existing items.
            ContextMenuList =
            [
                new MenuItem { Header = Properties.Resources.ID_TRAY_CONFIGURATION_NDRIVE, Command = new RelayCommand(OpenSettings) },
                new MenuItem { Header = Properties.Resources.IDS_TITLE_NOTICE, Command = new RelayCommand(OpenNotice) },
                new MenuItem { Header = Properties.Resources.hybrid_helpcenter, Command = new RelayCommand(OpenHelpCenter) },
                new MenuItem { Header = Properties.Resources.ID_TRAY_VERSIONINFO_NDRIVE, Command = new RelayCommand(OpenVersionInformation) },
                new MenuItem { Header = Properties.Resources.ID_TRAY_LOGIN_NDRIVE, Command = new RelayCommand(OpenLoginWindowContext) },
                new MenuItem { Header = Properties.Resources.LW_systray_menu_quitexp, Command = new RelayCommand(QuitProgram) }
            ];
        }
    }
}
