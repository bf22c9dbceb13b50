/*
 * Confirmation dialog with an optional modal mode. When doModal is set, it centres itself,
 * disables every other application window and tells the view model to block them. Both steps are
 * undone once the dialog is hidden or closed. Closing from the title bar runs the view model's
 * extended cancel command.
 */
using System;
using System.Windows;

using StorageService.UICore.ViewModels.Dialogs;

namespace StorageService.DalsaNix.Views.Dialogs;
public partial class ErrorRedIconConfirmDialog : DalsaNixBaseDialog
{
    ErrorRedIconConfirmDialogViewModel viewModel;

    public ErrorRedIconConfirmDialog(ErrorRedIconConfirmDialogViewModel data, Window parent = null, bool doModal = false) : base(data, parent)
    {
        DataContext = this.viewModel = data;
        InitializeComponent();
        this.Owner = parent;
        titleBar.OnCloseCallback = new(OnCloseCallback);
        if (Environment.OSVersion.Version.Build < 22000)
        {
            Style = (Style)Application.Current.FindResource("ResponsiveWindowNoRound");
        }

        if (doModal)
        {
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            // The same collection is captured here and reused by both restore handlers below.
            var allWindows = Application.Current.Windows;
            foreach (Window window in allWindows)
            {
                if (window != this)
                {
                    window.IsEnabled = false;
                }
            }
            viewModel.BlockAllWindows(true);
            // Hiding and then closing fires both handlers, so re-enabling and
            // BlockAllWindows(false) can run twice.
            Closed += (s, e) => { foreach (Window window in allWindows) { window.IsEnabled = true; } viewModel.BlockAllWindows(false); };
            IsVisibleChanged += (s, e) =>
            {
                if (!IsVisible)
                {
                    foreach (Window window in allWindows) { window.IsEnabled = true; }
                    viewModel.BlockAllWindows(false);
                }
            };
        }
    }

    private bool OnCloseCallback()
    {
        viewModel?.ExtendedCancelCommand?.Execute(null);
        return true;
    }

}
