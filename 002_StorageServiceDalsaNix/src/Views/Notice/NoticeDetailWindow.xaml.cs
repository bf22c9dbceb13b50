/*
 * Window that hosts NoticeDetailPage in its frame, appears in the taskbar, and is centred on
 * screen once, when it is constructed.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Messaging;
using StorageService.UICore.Services;
using System.Reflection.Metadata;
using System.Windows;
using System.Windows.Controls;

namespace StorageService.DalsaNix.Views.Notice
{
    /// <summary>
    /// NoticeDetailwindow.xaml 的互動邏輯
    /// </summary>
    public partial class NoticeDetailWindow : DalsaNixWindowBase
    {
        public NoticeDetailWindow()
        {
            InitializeComponent();
            ShowInTaskbar = true;
            var page = Ioc.Default.GetService<NoticeDetailPage>();
            navframe.Navigate(page);

            WindowUtility.CenterWindowOnScreen(this);

            IsVisibleChanged += (s, e) =>
            {
                if (IsVisible)
                {
                    // Setting Topmost on and straight off brings the window to the front each time
                    // it is shown, without leaving it pinned above other windows.
                    Topmost = true;
                    Topmost = false;
                }
            };
        }

    }
}
