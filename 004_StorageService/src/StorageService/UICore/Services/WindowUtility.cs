/*
 * Static helpers that show, raise and center WPF windows; each one returns at once for a null
 * window.
 */
using System.Windows;

namespace StorageService.UICore.Services
{
    public static class WindowUtility
    {
        public static void ActivateOnTop(Window window)
        {
            if (window == null) return;

            window.Show();
            window.Activate();
            // Setting Topmost on and then off raises the window above the others without leaving
            // it pinned on top.
            window.Topmost = true;
            window.Topmost = false;
            window.Focus();
        }

        public static void CenterWindowOnScreen(Window window)
        {
            if (window == null) return;

            double screenWidth = SystemParameters.PrimaryScreenWidth;
            double screenHeight = SystemParameters.PrimaryScreenHeight;

            double windowWidth = window.Width;
            double windowHeight = window.Height;

            // Centers on the primary screen using the window's Width and Height; for example, a
            // 1920x1080 screen with an 800x600 window gives Left 560 and Top 240.
            window.Left = (screenWidth - windowWidth) / 2;
            window.Top = (screenHeight - windowHeight) / 2;
        }

        public static void SetModelessWindow(Window window)
        {
            if (window == null) return;

            // Unlike ActivateOnTop, this doesn't call Show or Activate; it centers the window,
            // shows it in the taskbar and raises it.
            CenterWindowOnScreen(window);
            window.ShowInTaskbar = true;
            window.Focus();
            window.Topmost = true;
            window.Topmost = false;
        }
    }
}
