/*
 * Progress window that hosts ProgressPage and stays out of the taskbar. It is centred over its
 * owner when SetOwnerWindow was called before Loaded; without an owner, it is made modeless.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Messaging;
using StorageService.UICore.Services;
using StorageService.UICore.ViewModels;
using System.Windows;

namespace StorageService.DalsaNix.Views.Progress
{
    /// <summary>
    /// ProgressWindow.xaml 的互動邏輯
    /// </summary>

    public partial class ProgressWindow : DalsaNixWindowBase
    {
        public ProgressWindow()
        {
            InitializeComponent();
            ShowInTaskbar = false;
            PreferClose = true;
            var progressPage = Ioc.Default.GetService<ProgressPage>();
            navframe.Navigate(progressPage);

            Loaded += ProgressWindow_Loaded;
        }

        private void ProgressWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if (Owner != null)
            {
                // Centring assumes a fixed 380 by 94 size instead of the window's measured size.
                // For example, an owner at Left 100 with Width 1000 gives Left = 100 + (1000 −
                // 380) / 2 = 410.
                this.Left = Owner.Left + (Owner.Width - 380) / 2;
                this.Top = Owner.Top + (Owner.Height - 94) / 2;
            }
            else
            {
                WindowUtility.SetModelessWindow(this);
            }
        }

        /// <summary>
        /// Must be called before the window loads, since the owner is only read in the Loaded
        /// handler.
        /// </summary>
        public void SetOwnerWindow(Window parentWnd)
        {
            this.Owner = parentWnd;
        }
    }
}
