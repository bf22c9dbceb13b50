/*
 * Hosts a Sync11SelectRemotePage in a window kept off the taskbar. The window forwards its Closing
 * event to the page and passes the optional start path to the page before navigating to it.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using StorageService.UICore.ViewModels.Settings.Sync11;
using System.ComponentModel;
using System.Windows;

namespace StorageService.DalsaNix.Views.Settings.Sync11
{
    /// <summary>
    /// Interaction logic for Sync11SelectRemoteWindow.xaml
    /// </summary>
    public partial class Sync11SelectRemoteWindow : DalsaNixWindowBase
    {
        public Sync11SelectRemoteWindow(string path = "")
        {
            InitializeComponent();
            base.ShowInTaskbar = false;
            this.PreferClose = true;

            var page = Ioc.Default.GetRequiredService<Sync11SelectRemotePage>();
            Closing += new System.ComponentModel.CancelEventHandler(page.Sync11SelectRemotePage_Closing);

            // Set before Navigate so the path is ready when the page's tree view loads and passes
            // it to InitData.
            page.StartPath = path;


            navframe.Navigate(page);
        }

        public Window window
        {
            get
            {
                return this;
            }
        }
    }
}
