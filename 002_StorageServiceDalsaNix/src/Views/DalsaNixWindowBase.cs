/*
 * Base for borderless, fixed-size windows that hide instead of closing and adjust DWM frame
 * rendering once loaded. The constructor picks a non-rounded style on Windows builds before 22000.
 * Loaded sets the non-client rendering policy and a one-pixel frame margin, then calls the
 * OnAfterBaseWindowLoaded hook for subclasses.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using System;
using System.Windows;
using System.ComponentModel;
using System.Runtime.InteropServices;
using StorageService.UICore.Common;
using CalriRen.NLogger;

namespace StorageService.DalsaNix.Views;
public class DalsaNixWindowBase : Window
{
    /// <summary>
    /// While false, Closing is cancelled and the window is only hidden; set it true before Close to
    /// really close the window.
    /// </summary>
    protected bool PreferClose = false;

    #region Private
    protected const int DWMWA_NCRENDERING_POLICY = 2;

    [DllImport("dwmapi.dll", EntryPoint = "DwmSetWindowAttribute")]
    protected static  extern int DwmSetWindowAttribute(nint hwnd, int dwAttribute, ref int pvAttribute, int cbAttribute);

    [DllImport("dwmapi.dll", EntryPoint = "DwmExtendFrameIntoClientArea")]
    protected static extern int DwmExtendFrameIntoClientArea(nint hWnd, ref MARGINS pMarInset);

    #endregion Private

    public DalsaNixWindowBase()
    {
        WindowStyle = WindowStyle.None;
        this.ResizeMode = ResizeMode.NoResize;

        this.Title = LocalizedString.GetAppTitle();

        if (Environment.OSVersion.Version.Build < 22000)
        {
            // FindResource throws if the application lacks this style.
            this.Style = (Style)Application.Current.FindResource("ResponsiveWindowNoRound");
        }

        Loaded += Window_Loaded;
        Closing += Window_Closing;
    }

    private void Window_Closing(object? sender, CancelEventArgs e)
    {
        if (!PreferClose)
        {
            e.Cancel = true;
            Hide();
        }
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        try
        {
            var windowPointer = new System.Windows.Interop.WindowInteropHelper(this).Handle;
            // 2 enables non-client rendering; 4 is the byte size of this int.
            var renderingPolicy = 2;
            DwmSetWindowAttribute(windowPointer, DWMWA_NCRENDERING_POLICY, ref renderingPolicy, 4);

            MARGINS margins = new MARGINS() { cxLeftWidth = 1, cxRightWidth = 1, cyTopHeight = 1, cyBottomHeight = 1 };
            DwmExtendFrameIntoClientArea(windowPointer, ref margins);
            // Runs only if the DWM calls throw no exception, since their HRESULTs are ignored; an
            // exception from an override is also caught and logged below.
            OnAfterBaseWindowLoaded();
        }
        catch (Exception ex)
        {
            Ioc.Default.GetService<ILoggerService>()?.Error("Failed to set window attributes for rounded corners: " + ex.Message,false);
        }
    }

    protected virtual void OnAfterBaseWindowLoaded()
    {

    }

    protected struct MARGINS
    {
        public int cxLeftWidth;
        public int cxRightWidth;
        public int cyTopHeight;
        public int cyBottomHeight;
    }
}
