/*
 * Holds the shared state of the dialog windows: button captions, title, content text and which
 * buttons show, all derived from one DialogStyle. The OK and close commands take the window as
 * their parameter, record DlgResult and close it, then run any optional extended command. Derived
 * view models react to title changes through the OnTitleStrUpdated hook and may replace OkCommand.
 */
using System.Windows;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using StorageService.UICore.Models.Enum;
using StorageService.UICore.Properties;
using StorageService.UICore.Services;
using StorageService.UICore.Services.Interface;

namespace StorageService.UICore.ViewModels.Dialogs;

public partial class BaseDialogViewModel : ObservableObject
{
    /// <summary>
    /// Resolved from the global container on every access; GetRequiredService throws if no
    /// IDialogPipeService is registered.
    /// </summary>
    private IDialogPipeService pipeService => Ioc.Default.GetRequiredService<IDialogPipeService>();

    private DialogStyle _style = DialogStyle.UseBtnCancelOk;
    /// <summary>
    /// Set to true by OK and to false by close, but only when the command parameter is an IWindow;
    /// otherwise it keeps its previous value.
    /// </summary>
    public bool DlgResult;

    [ObservableProperty]
    protected string cancelBtnStr = Resources.alert_cancel;

    [ObservableProperty]
    protected string okBtnStr = Resources.alert_confirm;

    [ObservableProperty]
    private string titleStr = string.Empty;

    [ObservableProperty]
    private string contentStr = string.Empty;

    [ObservableProperty]
    private bool closeBtnVisibility = true;

    public Visibility? IsUseCancelBtn => _style is DialogStyle.UseBtnCancel or DialogStyle.UseBtnCancelOk ? Visibility.Visible : Visibility.Collapsed;
    public Visibility? IsUseOkBtn => _style is DialogStyle.UseBtnOk or DialogStyle.UseBtnCancelOk ? Visibility.Visible : Visibility.Collapsed;
    public Visibility? IsUseContent => ContentStr is null or "" ? Visibility.Collapsed : Visibility.Visible;

    public ICommand CloseCommand { get; }

    public ICommand OkCommand { get; set; }
    public RelayCommand ExtendedOkCommand { get; set; }
    public RelayCommand ExtendedCancelCommand { get; set; }

    public bool PersistOnCloseAll { get; set; } 

    public BaseDialogViewModel(DialogStyle style = DialogStyle.UseBtnCancelOk)
    {
        _style = style;
        CloseCommand = new RelayCommand<object>(OnCloseClick);
        OkCommand = new RelayCommand<object>(OnOkClick);

        // Replaces the field's initial true with a value derived from the style, so any style
        // other than UseBtnCancel or UseBtnCancelOk hides the close button.
        UpdateCloseBtnVisibility();
    }

    private void OnCloseClick(object parent)
    {
        if (parent is IWindow parentWindow)
        {
            DlgResult = false;
            parentWindow.Close();
        }

        // Runs whether or not a window was passed, and after that window has been closed.
        if (ExtendedCancelCommand?.CanExecute(null) == true) ExtendedCancelCommand.Execute(null);
    }

    private void OnOkClick(object parent)
    {
        if (parent is IWindow parentWindow)
        {
            DlgResult = true;
            parentWindow.Close();
        }
        
        if(ExtendedOkCommand?.CanExecute(null) == true) ExtendedOkCommand.Execute(null);
    }

    public void SetDialogStyle(DialogStyle style)
    {
        _style = style;
        // The visibility properties are computed, so listeners are told to re-read them after the
        // style changes.
        OnPropertyChanged(nameof(IsUseCancelBtn));
        OnPropertyChanged(nameof(IsUseOkBtn));

        UpdateCloseBtnVisibility();
    }

    private void UpdateCloseBtnVisibility()
    {
        if (_style is DialogStyle.UseBtnCancel or DialogStyle.UseBtnCancelOk)
        {
            CloseBtnVisibility = true;
        }
        else
        {
            CloseBtnVisibility = false;
        }
    }

    /// <summary>
    /// Overrides the style-derived value until the next SetDialogStyle call recomputes it.
    /// </summary>
    public void SetCloseBtnVisibility(bool visible)
    {
        CloseBtnVisibility = visible;
    }

    public void BlockAllWindows(bool enabled)
    {
        pipeService?.BlockAllWindows(enabled);
    }

    protected virtual void OnTitleStrUpdated(string value)
    {
    }

    /// <summary>
    /// The generated setter calls this only when the new title differs from the old one, and it
    /// forwards to the virtual hook so subclasses can rebuild content from the title.
    /// </summary>
    partial void OnTitleStrChanged(string value)
    {
        OnTitleStrUpdated(value);
    }
}
