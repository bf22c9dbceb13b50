/*
 * Base for dialogs whose result lives in a view model: the constructor sets title, owner and
 * model, and ShowDialog returns the model's DlgResult once the modal loop ends.
 */
using StorageService.UICore.Common;
using StorageService.UICore.Services;
using StorageService.UICore.ViewModels.Dialogs;
using System.Windows;

namespace StorageService.DalsaNix.Views;

public class DalsaNixBaseDialog : Window, IWindow
{
    protected BaseDialogViewModel? baseModel;

    public DalsaNixBaseDialog()
    {

    }
    public DalsaNixBaseDialog(BaseDialogViewModel model, Window parent)
    {

        this.Title = LocalizedString.GetAppTitle();
        this.Owner = parent;
        this.baseModel = model;

        this.Loaded += DalsaNixBaseDialog_Loaded;
    }

    private void DalsaNixBaseDialog_Loaded(object sender, RoutedEventArgs e)
    {
        if(this.Owner is null)
        {
            WindowUtility.SetModelessWindow(this);
        }
    }
    /// <summary>
    /// Hides Window.ShowDialog, so it applies only when called through this type; it yields null
    /// without a model.
    /// </summary>
    public new bool? ShowDialog() 
    {
        base.ShowDialog();
        return baseModel?.DlgResult;
    }
    public new void Close()
    {
        base.Close();
    }
}
