/*
 * Dialog bound to a BaseDialogViewModel that only loads its XAML and, on Windows builds below
 * 22000, swaps in the ResponsiveWindowNoRound style; it sets up no title-bar close handling.
 */
using System;
using System.Windows;

using StorageService.UICore.ViewModels.Dialogs;

namespace StorageService.DalsaNix.Views.Dialogs;
public partial class ModelConfirmDialog : DalsaNixBaseDialog
{
    public ModelConfirmDialog(BaseDialogViewModel data, Window parent = null) : base(data, parent)
    {
        DataContext = data;
        InitializeComponent();
        if (Environment.OSVersion.Version.Build < 22000)
        {
            Style = (Style)Application.Current.FindResource("ResponsiveWindowNoRound");
        }
    }
}
