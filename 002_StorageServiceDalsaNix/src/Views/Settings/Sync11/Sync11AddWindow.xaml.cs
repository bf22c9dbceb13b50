/*
 * Hosts a Sync11AddPage as a child dialog owned by the settings window and kept off the taskbar.
 * The window's Closing event is forwarded to the page, and the window centres itself over the
 * settings window after loading.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using StorageService.UICore.ViewModels.Settings.Sync11;
using System.Windows;

namespace StorageService.DalsaNix.Views.Settings.Sync11
{
    /// <summary>
    /// Interaction logic for Sync11AddWindow.xaml
    /// </summary>
    public partial class Sync11AddWindow : DalsaNixWindowBase
    {
        public Sync11AddWindow()
        {
            InitializeComponent();
            var page = Ioc.Default.GetRequiredService<Sync11AddPage>();
            navframe.Navigate(page);
            Closing += new System.ComponentModel.CancelEventHandler(page.Sync11AddPage_Closing);

            base.ShowInTaskbar = false;
            this.PreferClose = true;
            this.Owner = mainSetting;

        }

        /// <summary>
        /// A field initializer runs before the constructor body, so mainSetting is already set when
        /// the constructor assigns Owner.
        /// </summary>
        private SettingsWindow mainSetting = Ioc.Default.GetRequiredService<SettingsWindow>();

        public Window window
        {
            get
            {
                return this;
            }
        }

        protected override void OnAfterBaseWindowLoaded()
        {
            // With the settings window at Left 100 and Width 950, Left becomes 100 + (950 - 550) /
            // 2 = 300; Top is worked out the same way.
            Left = mainSetting.Left + (mainSetting.Width - 550d) / 2;
            Top = mainSetting.Top + (mainSetting.Height - 458d) / 2;
        }
    }
}
