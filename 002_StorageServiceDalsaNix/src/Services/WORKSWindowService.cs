/*
 * Opens, shows, hides and positions the application's windows on behalf of IWindowService callers.
 * Most windows are resolved from the Ioc.Default container and brought forward through
 * WindowUtility, while the Sync11 dialogs are created fresh and shown modally. A static map of
 * name to blocking window is shared by every instance. While the settings window's name is
 * registered there, ShowSettingsWindow with a page raises the registered window instead of the
 * settings window. ShowWindow and CloseProgress marshal their work onto a dispatcher; the other
 * methods touch windows on the calling thread.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using StorageService.UICore.Services;
using StorageService.UICore.ViewModels;
using StorageService.UICore.ViewModels.Settings;
using StorageService.DalsaNix.Views;
using StorageService.DalsaNix.Views.ConditionalAccessPolicy;
using StorageService.DalsaNix.Views.Notice;
using StorageService.DalsaNix.Views.Onboard;
using StorageService.DalsaNix.Views.Progress;
using StorageService.DalsaNix.Views.Sendlog;
using StorageService.DalsaNix.Views.Settings;
using StorageService.DalsaNix.Views.Settings.Sync11;
using StorageService.DalsaNix.Views.SyncError;
using StorageService.DalsaNix.Views.SyncOff;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using StorageService.UICore.Models.Enum;

namespace StorageService.DalsaNix.Services
{
    class WORKSWindowService : IWindowService
    {
        public void ShowGuiTestWindow()
        {
            var window = new GuiTestWindow();
            window.Show();
        }

        public void ShowSettingsWindow(SettingsViewModel.SettingsPageIndex? page, bool isShow = true)
        {
            // If a blocking window is registered under the settings window's name, that window is
            // centered and raised instead. The page and isShow arguments are then ignored.
            if (IsBlocked(nameof(SettingsWindow))) {
                WindowUtility.CenterWindowOnScreen(_blockedList[nameof(SettingsWindow)]);
                WindowUtility.ActivateOnTop(_blockedList[nameof(SettingsWindow)]);
                return;
            }
            if (!isShow) {
                // Hiding happens only when SettingsWindow.IsCreated is true, and that flag is
                // checked before the container is asked for the window.
                if (SettingsWindow.IsCreated) {
                    Ioc.Default.GetService<SettingsWindow>()?.Hide();
                    
                }
                return;
            }

            // A null page with isShow true does nothing.
            if (!page.HasValue) return;

            WindowUtility.ActivateOnTop(Ioc.Default.GetService<SettingsWindow>());
            Ioc.Default.GetService<SettingsPage>()?.NavigateTo(page.Value);
        }

        public void ShowSettingsWindow(bool isShow)
        {
            var window = Ioc.Default.GetService<SettingsWindow>();
            if (isShow)
                WindowUtility.ActivateOnTop(window);
            else 
                window?.Hide();
        }

        public void ShowWindow(string windowName, bool isShow)
        {
            // BeginInvoke queues the work on the application dispatcher and returns at once. The
            // caller does not wait, and the window changes state later.
            Application.Current.Dispatcher.BeginInvoke(() =>
            {
                Window window = null;
                bool isNeedSetCenter = false;
                // Only three names are recognised. Any other name leaves window null, so the hide
                // branch does nothing.
                switch (windowName)
                {
                    case nameof(SettingsWindow):
                        window = Ioc.Default.GetService<SettingsWindow>();
                        break;
                    case nameof(SyncErrorWindow):
                        window = Ioc.Default.GetService<SyncErrorWindow>();
                        break;
                    case nameof(Sync11OffWindow):
                        // GetRequiredService throws if the type is not registered, whereas
                        // GetService returns null.
                        window = Ioc.Default.GetRequiredService<Sync11OffWindow>();
                        isNeedSetCenter = true;
                        break;
                    default:
                        break;
                }

                if (isShow)
                {
                    WindowUtility.ActivateOnTop(window);
                    // Centering runs after activation, and only for the Sync11 off window.
                    if (isNeedSetCenter)
                    {
                        WindowUtility.CenterWindowOnScreen(window);
                    }
                }
                else
                    window?.Hide();
            });
        }

        public void ShowNoticeDetail(bool show = true)
        {
            var window = Ioc.Default.GetService<NoticeDetailWindow>();
            if (show)
            {
                // Hiding first and then showing re-shows the same instance whether or not it was
                // already visible.
                window?.Hide();

                if (window != null)
                    window.Show();
            }
            else
                window?.Hide();
        }

        public void CloseProgress()
        {
            var wnd = Ioc.Default.GetService<ProgressWindow>();
            // Invoke runs the hide synchronously on the window's own thread. This lets background
            // threads call it, and it returns only after the window is hidden.
            wnd?.Dispatcher.Invoke(new System.Action(() => { wnd.Hide(); }));
        }

        public void ShowSync11AddDlg()
        {
            var wnd = new Sync11AddWindow();
            // ShowDialog blocks the caller until the new dialog closes.
            wnd.ShowDialog();
        }
        public void ShowSync11SelectFolderDlg(Window parent, string path = "")
        {
            var wnd = new Sync11SelectRemoteWindow(path) { Owner = parent };
            // Once loaded, the dialog moves to the parent's top-left corner, and with Owner set it
            // stays above the parent.
            wnd.Loaded += (s, e) =>
            {
                var window = ((Window)s);
                window.Left = parent.Left;
                window.Top = parent.Top;
            };
            wnd.ShowDialog();
        }

        public void ShowSendlogWindow()
        {
            // The visibility state of the send-log view model is refreshed before the window is
            // raised.
            Ioc.Default.GetRequiredService<SendlogViewModel>().RefreshSendLogVisibility();

            // An already open SendlogWindow is reused; the container is asked for one only when
            // none is open.
            var window = Application.Current.Windows.OfType<SendlogWindow>().FirstOrDefault();
            window ??= Ioc.Default.GetRequiredService<SendlogWindow>();
            WindowUtility.ActivateOnTop(window);
        }

        public void ShowNoticeWindow(bool show = true)
        {
            var window = Ioc.Default.GetService<NoticeWindow>();
            if (show)
                WindowUtility.ActivateOnTop(window);
            else
                window?.Hide();
        }

        public Window? GetSettingWindow()
        {
            Window? window = Ioc.Default.GetService<SettingsWindow>();
            // Returns null both when the container has no settings window and when one exists but
            // has not loaded yet.
            if (window == null || !window.IsLoaded)
            {
                return null;
            }

            return window;
        }

        public void ShowSyncErrorWindow() {
            var window = Ioc.Default.GetService<SyncErrorWindow>();
            window?.Show();
        }

        public void ShowOnboardWindow(Brand brand = UICore.Models.Enum.Brand.ZENDAVO) {
            WindowUtility.ActivateOnTop(Ioc.Default.GetService<Views.Onboard.OnboardWindowV2>());
        }

        public void ShowCAPWindow(bool show = true)
        {
            var window = Ioc.Default.GetService<ConditionalAccessPolicyWindow>();
            if (show)
            {
                window?.Show();
            }
            else
                window?.Hide();
        }
        #region  Block window
        /// <summary>
        /// Maps a window name to the window that blocks it. Because the field is static, every
        /// service instance shares the same map.
        /// </summary>
        private static Dictionary<string, Window> _blockedList = new Dictionary<string, Window>();

        public void AddBlockingWindow(string wndName, Window parent)
        {
            lock(this)
            {
                // The first registration for a name wins; a later Add for the same name is
                // ignored.
                if (_blockedList.ContainsKey(wndName))
                {
                    return;
                }
                _blockedList.Add(wndName, parent);
            }
        }

        public void RemoveBlockingWindow(string wndName)
        {
            lock(this)
            {
                // Removing a name that is not registered does nothing.
                _blockedList.Remove(wndName);
            }
        }
        public void BringBlockDialogToFront(string wndName)
        {
            Window? wnd;
            lock(this) {
                // The window is read under the lock, and the centering and activation below run
                // after the lock is released.
                if (!_blockedList.TryGetValue(wndName, out wnd))
                    return;
            }

            WindowUtility.CenterWindowOnScreen(wnd);
            WindowUtility.ActivateOnTop(wnd);
        }

        private bool IsBlocked(string wndName)
        {
            lock (this)
            {
                return _blockedList.ContainsKey(wndName);
            }
        }
        #endregion
    }
}
