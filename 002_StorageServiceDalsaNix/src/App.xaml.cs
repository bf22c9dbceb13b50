/*
 * Starts the WPF tray application as a single instance per mutex name, builds its dependency
 * injection container and opens a named pipe server for incoming messages. The constructor first
 * checks the named mutex and exits the process if another holder keeps it past a three second
 * wait. Otherwise it sets the UI culture, builds the provider, publishes it through Bootstrapper
 * and loads the XAML. The logger resolved from the container is given to both the pipe server and
 * its message handler before the server starts listening. On exit the logger and the mutex are
 * disposed, so the mutex is held for the whole life of the process.
 */
using Microsoft.Extensions.DependencyInjection;
using CalriRen.NLogger;
using CalriRen.NPipe;
using Services.PipeService;
using StorageService.UICore;
using StorageService.UICore.Comm;
using StorageService.UICore.Models;
using StorageService.UICore.Services;
using StorageService.UICore.Services.Interface;
using StorageService.UICore.ViewModels;
using StorageService.UICore.ViewModels.Dialogs;
using StorageService.UICore.ViewModels.Settings;
using StorageService.UICore.ViewModels.Settings.Sync11;
using StorageService.UICore.ViewModels.SyncError;
using StorageService.UICore.ViewModels.SyncOff;
using StorageService.DalsaNix.Common;
using StorageService.DalsaNix.Services;
using StorageService.DalsaNix.Views.ConditionalAccessPolicy;
using StorageService.DalsaNix.Views.Notice;
using StorageService.DalsaNix.Views.Onboard;
using StorageService.DalsaNix.Views.Progress;
using StorageService.DalsaNix.Views.Sendlog;
using StorageService.DalsaNix.Views.Settings;
using StorageService.DalsaNix.Views.Settings.Sync11;
using StorageService.DalsaNix.Views.SyncError;
using StorageService.DalsaNix.Views.SyncOff;
using StorageService.DalsaNix.Views.Tray;
using System;
using System.Diagnostics;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Resources;
using System.Threading;
using System.Windows;

namespace StorageService.DalsaNix
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Hides Application.Current with a typed version so callers can reach Services without
        /// casting; the cast throws if the running application object is not this App.
        /// </summary>
        public static new App Current => (App)Application.Current;

        /// <summary>
        /// Named mutex created by IsAlreadyRunning. It stays owned until OnExit disposes it, and
        /// while it is owned a second launch waits and then exits.
        /// </summary>
        private Mutex _mutex;

        public App()
        {
            // The check comes before anything else is built, so a second instance ends without
            // creating services, windows or a pipe server. Disposing the mutex it created is its
            // only cleanup before Environment.Exit ends the process with code 0.
            if (IsAlreadyRunning())
            {
                _mutex?.Dispose();

                Environment.Exit(0);
            }

            // Turns off adorner-based rendering of TextBox selection through an AppContext switch.
            // It is set before InitializeComponent so controls created from XAML see it.
            AppContext.SetSwitch("Switch.System.Windows.Controls.Text.UseAdornerForTextboxSelectionRendering", false);
            // UI culture comes from AppConfig.AppLanguageCode, so resource lookups on this thread
            // use that language; GetCultureInfo throws for an unknown culture name.
            Thread.CurrentThread.CurrentUICulture = CultureInfo.GetCultureInfo(AppConfig.AppLanguageCode);
            // The provider is built and handed to Bootstrapper before InitializeComponent, so it
            // already exists while App.xaml is being loaded.
            Services = ConfigureServices();
            Bootstrapper.SetServiceProvider(Services);

            InitializeComponent();

            if (Services == null)
            {
                throw new Exception("IServiceProvider fail");
            }

            // GetService returns null for an unregistered type. ILoggerService and INPipeServer
            // are both registered as singletons in ConfigureServices, so these are the same
            // instances that every other consumer resolves.
            var logger = Services.GetService<ILoggerService>();
            logger.Information("App Start : " + AppConfig.PipeServerName + ", " + AppConfig.PipeName, false);

            // The logger and message handler are attached before Start, so the server has both in
            // place once it begins listening on AppConfig.PipeName.
            var pipeServer = Services.GetService<INPipeServer>();
            pipeServer.SetLogger(logger);
            pipeServer.RegisterMessageHandler(new PipeMessageHandler(logger));
            pipeServer.Start(AppConfig.PipeName);
        }
        /// <summary>
        /// Root provider for the whole application, assigned once in the constructor and read-only
        /// afterwards.
        /// </summary>
        public IServiceProvider Services { get; }

        /// <summary>
        /// Singleton registrations give one shared instance for the provider's lifetime, so a
        /// singleton view model keeps its state between uses of its views. Transient registrations
        /// produce a new instance on every resolve; for example, each request for ProgressWindow
        /// yields a new window.
        /// </summary>
        private static IServiceProvider ConfigureServices()
        {
            var services = new ServiceCollection();

            // Models
            services.AddSingleton<AppStateModel>();

            // Views
            services.AddTransient<TrayWindowView>();
            services.AddSingleton<TrayWindowViewModel>();

            services.AddTransient<TrayWindowLoginControlView>();
            services.AddSingleton<TrayWindowLoginControlViewModel>();

            services.AddTransient<TrayWindowMainControlView>();
            services.AddSingleton<TrayWindowMainControlViewModel>();

            services.AddSingleton<ConditionalAccessPolicyPage>();
            services.AddSingleton<ConditionalAccessPolicyWindow>();
            services.AddSingleton<ConditionalAccessPolicyViewModel>();

            services.AddSingleton<SettingsWindow>();
            services.AddSingleton<SettingsViewModel>();
            services.AddSingleton<SettingsPage>();

            services.AddSingleton<Sync11Page>();
            services.AddSingleton<Sync11ViewModel>();

            services.AddSingleton<Sync11AddPage>();
            services.AddSingleton<Sync11AddViewModel>();
            services.AddTransient<Sync11SelectRemoteViewModel>();
            services.AddTransient<Sync11SelectRemotePage>();

            services.AddSingleton<Sync11OffViewModel>();
            services.AddSingleton<Sync11OffWindow>();

            services.AddSingleton<InfoSettingViewModel>();
            services.AddSingleton<InfoSetting>();

            services.AddSingleton<FileNotiSettingViewModel>();
            services.AddSingleton<FileNotiSetting>();

            services.AddSingleton<FaqSettingViewModel>();
            services.AddSingleton<FaqSetting>();

            services.AddSingleton<ConnectSettingsViewModel>();
            services.AddSingleton<ConnectSettingsPage>();
            services.AddTransient<ManuallySettingsViewModel>();
            services.AddTransient<ManualSettingsPage>();
            services.AddTransient<AuthenticationWindowViewModel>();
            services.AddTransient<AuthenticationWindow>();

            services.AddSingleton<SystemProxyServices>();
            services.AddSingleton<BasicSettingsViewModel>();
            services.AddTransient<VirtualDriveViewModel>();
            services.AddSingleton<BasicSettingsPage>();
            services.AddTransient<VirtualDriveWindows>();

            services.AddTransient<SendlogTracePage>();
            services.AddTransient<SendlogInfoPage>();
            services.AddTransient<SendlogWindow>();
            services.AddSingleton<SendlogViewModel>();

            services.AddSingleton<NoticeViewModel>();
            services.AddSingleton<NoticePage>();
            services.AddSingleton<NoticeWindow>();
            services.AddSingleton<NoticeDetailPage>();
            services.AddSingleton<NoticeDetailWindow>();

            services.AddTransient<OnboardWindowV2>();
            services.AddTransient<OnboardPage1>();
            services.AddTransient<OnboardPage2>();
            services.AddSingleton<OnboardViewModelV2>();

            services.AddTransient<ProgressViewModel>();
            services.AddTransient<ProgressPage>();
            services.AddTransient<ProgressWindow>();

            services.AddTransient<SyncFailItemViewModel>();
            services.AddSingleton<SyncFailViewModel>();
            services.AddTransient<SyncConflictViewModel>();
            services.AddSingleton<SyncErrorViewModel>();
            services.AddSingleton<SyncErrorPage>();
            services.AddSingleton<SyncFailPage>();
            services.AddSingleton<SyncConflictPage>();
            services.AddSingleton<SyncErrorWindow>();

            services.AddTransient<BaseDialogViewModel>();
            services.AddTransient<ErrorRedIconConfirmDialogViewModel>();
            services.AddSingleton<MessageDialogViewModel>();

            // Services
            services.AddSingleton<INPipeServer, NPipeServer>();
            services.AddSingleton<IWindowService, WORKSWindowService>();
            services.AddSingleton<IDialogService, DalsaNixDialogService>();
            services.AddSingleton<ILoggerService, LoggerService>();
            services.AddSingleton<INavigateService, NavigateService>();
            services.AddSingleton<ProxyService>();
            services.AddSingleton<ISync11PipeService, Sync11PipeService>();
            services.AddSingleton<IOnboardPipeService, OnboardPipeService>();
            services.AddSingleton<IProxyPipeService, ProxyPipeService>();
            services.AddSingleton<ISyncErrorPipeService, SyncErrorPipeService>();
            services.AddSingleton<IFaqPipeService, FaqPipeService>();
            services.AddSingleton<ITrayHomePipeService, TrayHomePipeService>();
            services.AddSingleton<ILoggerPipeService, LoggerPipeService>();
            services.AddSingleton<INoticePipeService, NoticePipeService>();
            services.AddSingleton<ICAPPipeService, CAPPipeService>();
            services.AddSingleton<ISendlogPipeService, SendlogPipeService>();
            services.AddSingleton<ISettingPipeService, SettingPipeService>();
            services.AddSingleton<IBasicSettingPipeService, BasicSettingPipeService>();
            services.AddSingleton<IDialogPipeService, DialogPipeService>();

            // Building the provider fixes the registrations; anything added to the collection
            // afterwards is not seen by the returned provider.
            return services.BuildServiceProvider();
        }

        /// <summary>
        /// base.OnExit runs first, then the logger is disposed, then the mutex. GetRequiredService
        /// throws if ILoggerService is not registered, whereas GetService would return null.
        /// </summary>
        protected override void OnExit(ExitEventArgs e)
        {
            base.OnExit(e);

            if (Services != null)
            {
                Services.GetRequiredService<ILoggerService>().Dispose();
            }

            _mutex?.Dispose();
        }

        /// <summary>
        /// Returns true only when the wait for the named mutex times out after three seconds,
        /// meaning another holder keeps it. A successful wait leaves this process owning the mutex
        /// until OnExit.
        /// </summary>
        private bool IsAlreadyRunning()
        {
            _mutex = new Mutex(false, Constant.ApplicationMutexName);

            try
            {
                if (!_mutex.WaitOne(TimeSpan.FromSeconds(3)))
                {
                    return true;
                }
            }
            catch (AbandonedMutexException) { }

            // Also reached after an AbandonedMutexException, which means a previous owner ended
            // without releasing the mutex. The wait still grants ownership in that case, so the
            // method reports that no other instance is running.
            return false;
        }
    }
}
