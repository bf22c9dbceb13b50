/*
 * Presents a remote folder tree for choosing a sync target and lets the user type a new folder
 * name into a placeholder box. The constructor puts the view model's FolderTree into the tree view
 * and registers GetRootTreeDone as a static callback on Sync11TreeFolderViewModel. Loading waits
 * until the tree view is Loaded, when InitData receives StartPath. A new folder is added through
 * FolderTree.AddFolder when Enter is pressed or the grid is clicked, and any node returned becomes
 * the selected one.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using StorageService.UICore.ViewModels.Settings.Sync11;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace StorageService.DalsaNix.Views.Settings.Sync11
{
    /// <summary>
    /// Interaction logic for Sync11SelectRemotePage.xaml
    /// </summary>
    public partial class Sync11SelectRemotePage : Page
    {
        /// <summary>
        /// TreeView_Loaded reads this value when it calls InitData, so it must be set before the
        /// tree view loads.
        /// </summary>
        public string StartPath { get; set; } = "";
        private Window window => Window.GetWindow(this);
        private bool isEnterKeyHit { get; set; }
        Sync11SelectRemoteViewModel viewModel = Ioc.Default.GetRequiredService<Sync11SelectRemoteViewModel>();

        public Sync11SelectRemotePage()
        {
            InitializeComponent();
            viewModel.GetWindowDelegate += GetWindow;
            viewModel.CloseWindowDelegate += CloseWindow;
            DataContext = viewModel;
            treeView.Items.Add(viewModel.FolderTree);
            treeView.Loaded += TreeView_Loaded;
            // OnLoadDone is static, so it points at the most recently constructed page.
            Sync11TreeFolderViewModel.OnLoadDone = GetRootTreeDone;
        }

        private void TreeView_Loaded(object sender, RoutedEventArgs e)
        {
            viewModel?.InitData(this.StartPath);
        }

        private void PlaceHolder_GotFocus(object sender, RoutedEventArgs e)
        {
            (sender as TextBox).SelectAll();
        }

        private void PlaceHolder_KeyDown(object sender, KeyEventArgs e)
        {
            var textbox = sender as TextBox;
            if (textbox == null)
                return;
            if (e.Key != Key.Enter)
                return;
            isEnterKeyHit = true; //為了防止輸入時按Enter鍵，LostFocus也會觸發，導致在沒輸入的情況下就空白鍵時，會導致輸入框消失

            // The new node is marked selected both on itself and in the static SelectedNode; a
            // null result leaves the selection unchanged.
            var resultNode = viewModel.FolderTree.AddFolder(textbox.Text);
            if (resultNode != null)
            {
                resultNode.IsSelected = true;
                Sync11TreeFolderViewModel.SelectedNode = resultNode;
            }
        }

        private void PlaceHolder_LostFocus(object sender, RoutedEventArgs e)
        {
            var textbox = sender as TextBox;
            if (textbox == null)
                return;

            // The typed text is passed to the view model, which decides what to do with it.
            viewModel.TextBoxIsLostFocus(textbox.Text);
        }

        /// <summary>
        /// Turns the indeterminate state into checked.
        /// </summary>
        private void CheckBox_Indeterminate(object sender, RoutedEventArgs e)
        {
            ((CheckBox)sender).IsChecked = true;
        }

        /// <summary>
        /// Runs through OnLoadDone when the root tree has loaded; it stops the loading storyboard
        /// and hides the cover.
        /// </summary>
        public void GetRootTreeDone()
        {
            ((Storyboard)this.FindResource("LoadingAnimate")).Stop();

            LoadingCover.Visibility = System.Windows.Visibility.Hidden;
        }

        //視窗Grid按下滑鼠左鍵
        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {

            this.folderGrid.Focus(); //為了不要讓輸入框失焦，讓它失焦導致會新增兩個資料夾


            // Deferring lets the focus change above, and any LostFocus it raises, finish first.
            // The folder is then added under the static TemporaryName and selected if a node comes
            // back.
            Application.Current.Dispatcher.BeginInvoke(() =>
            {
                var resultNode = viewModel.FolderTree.AddFolder(Sync11TreeFolderViewModel.TemporaryName);
                if (resultNode != null)
                {
                    resultNode.IsSelected = true;
                    Sync11TreeFolderViewModel.SelectedNode = resultNode;
                }
            });
        }

        private Window GetWindow()
        {
            return window;
        }

        private void CloseWindow()
        {
            window?.Close();
        }

        public void Sync11SelectRemotePage_Closing(object sender, CancelEventArgs e)
        {
            viewModel?.OnWindowClosing(sender, e);
        }
    }
}
