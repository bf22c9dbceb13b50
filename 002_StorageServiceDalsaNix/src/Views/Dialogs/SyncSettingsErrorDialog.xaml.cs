/*
 * Sync settings error dialog bound to a SyncSettingsErrorDialogViewModel that applies the
 * ResponsiveWindowNoRound style on Windows builds below 22000 and adds no close handling of its
 * own.
 */
using System;
using System.Windows;
using StorageService.UICore.ViewModels.Dialogs;

namespace StorageService.DalsaNix.Views.Dialogs;
public partial class SyncSettingsErrorDialog : DalsaNixBaseDialog
{
    public SyncSettingsErrorDialog(SyncSettingsErrorDialogViewModel data, Window parent = null) : base(data, parent)
    {
        DataContext = data;
        InitializeComponent();
        if (Environment.OSVersion.Version.Build < 22000)
        {
            Style = (Style)Application.Current.FindResource("ResponsiveWindowNoRound");
        }
    }
}
