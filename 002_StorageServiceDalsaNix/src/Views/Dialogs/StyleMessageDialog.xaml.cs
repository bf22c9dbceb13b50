/*
 * Message dialog bound to a StyleDialogViewModel that uses the ResponsiveWindowNoRound style on
 * builds below 22000 and sends the title bar's close to the extended cancel command.
 */
using System;
using System.Windows;
using StorageService.UICore.ViewModels.Dialogs;

namespace StorageService.DalsaNix.Views.Dialogs;
public partial class StyleMessageDialog : DalsaNixBaseDialog
{

    public StyleMessageDialog(StyleDialogViewModel data, Window parent = null) : base(data, parent)
    {
        InitializeComponent();
        DataContext = data;
        if (Environment.OSVersion.Version.Build < 22000)
        {
            Style = (Style)Application.Current.FindResource("ResponsiveWindowNoRound");
        }
        titleBar.OnCloseCallback = new(OnCloseCallback);
    }

    private bool OnCloseCallback()
    {
        // Both null checks make the close a no-op when there is no model or no command.
        baseModel?.ExtendedCancelCommand?.Execute(null);
        return true;
    }
}
