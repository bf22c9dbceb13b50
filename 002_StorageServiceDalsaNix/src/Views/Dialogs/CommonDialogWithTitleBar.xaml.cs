/*
 * Dialog bound to a BaseDialogViewModel that switches to the ResponsiveWindowNoRound style on
 * Windows builds below 22000 and turns the title bar's close into the view model's extended
 * cancel.
 */
using System;
using System.Windows;

using StorageService.UICore.ViewModels.Dialogs;

namespace StorageService.DalsaNix.Views.Dialogs;
public partial class CommonDialogWithTitleBar : DalsaNixBaseDialog
{
    public CommonDialogWithTitleBar(BaseDialogViewModel data, Window parent = null) : base(data, parent)
    {
        DataContext = data;
        InitializeComponent();
        if (Environment.OSVersion.Version.Build < 22000)
        {
            Style = (Style)Application.Current.FindResource("ResponsiveWindowNoRound");
        }
        titleBar.OnCloseCallback = new(OnCloseCallback);
    }

    private bool OnCloseCallback()
    {
        // Nothing runs when the view model has no extended cancel command.
        baseModel.ExtendedCancelCommand?.Execute(null);
        return true;
    }
}
