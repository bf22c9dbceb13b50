/*
 * Backs a confirm dialog whose body is a list of content items, which can be bulleted, coloured
 * and followed by a hyperlink. A DialogContentStyle, set in the constructor or through
 * SetContentSyle, decides bullet visibility, the hyperlink panel, the margins and the text brush.
 * Callers fill the title, content, link and button captions through the setters, and may replace
 * the hyperlink or OK command.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using StorageService.UICore.Models.Enum;
using ZalneLix.Models.Dialog;

namespace StorageService.UICore.ViewModels.Dialogs;

public partial class ErrorRedIconConfirmDialogViewModel : BaseDialogViewModel
{
    public ObservableCollection<ContentItemData> ContentList
    {
        get
        {
            return contentList;
        }
        set
        {
            contentList = value;
            OnPropertyChanged(nameof(ContentList));
        }
    }

    private ObservableCollection<ContentItemData> contentList;

    [ObservableProperty]
    private string displayText;

    [ObservableProperty]
    private string linkStr = string.Empty;

    private Brush brush;
    private Visibility? hyperLinkPanel;
    public ICommand HyperLinkCommand { get; set; }

    private DialogContentStyle _contentStyle;

    public Visibility? UseBulleted => _contentStyle == DialogContentStyle.UseContentOnlyWithButlleted || _contentStyle == DialogContentStyle.UseContentWithButlletedAndHyperLink ? Visibility.Visible : Visibility.Collapsed;
    /// <summary>
    /// Collapsed when the list is null or has no items.
    /// </summary>
    public Visibility? IsUseContent => ContentList is null or { Count: <= 0 } ? Visibility.Collapsed : Visibility.Visible;
    public Visibility? HyperLinkPanel => _contentStyle == DialogContentStyle.UseContentAndHyperlink || _contentStyle == DialogContentStyle.UseContentWithButlletedAndHyperLink && LinkStr != null && LinkStr != string.Empty ? Visibility.Visible : Visibility.Collapsed;
    /// <summary>
    /// Hyperlink styles get a 24-unit top margin and the others get 16; the remaining sides stay at
    /// 24.
    /// </summary>
    public Thickness? ParentGrid => _contentStyle == DialogContentStyle.UseContentAndHyperlink || _contentStyle == DialogContentStyle.UseContentWithButlletedAndHyperLink ? new Thickness(24, 24, 24, 24) : new Thickness(24, 16, 24, 24);
    public Brush Brush
    {
        get
        {
            switch (_contentStyle)
            {
                case DialogContentStyle.DataObjectUsingGray800:
                case DialogContentStyle.UseContentAndHyperlink:
                    // Looks up the application resource first and falls back to a fixed colour
                    // when the resource is missing or is not a Brush.
                    return Application.Current.TryFindResource("brushGray800") as Brush ?? new SolidColorBrush((Color)ColorConverter.ConvertFromString("#3F4247"));
                default:
                    return Application.Current.TryFindResource("brushGray700") as Brush ?? new SolidColorBrush((Color)ColorConverter.ConvertFromString("#676E77"));
            }
        }
    }

    public ErrorRedIconConfirmDialogViewModel(DialogStyle style = DialogStyle.UseBtnCancelOk, DialogContentStyle contentStyle = DialogContentStyle.UseContentOnly) : base(style)
    {
        _contentStyle = contentStyle;
        HyperLinkCommand = new RelayCommand(OnHyperLinkClick);
    }

    public void SetTitle(string title)
    {
        TitleStr = title;
    }

    public void SetContent(ObservableCollection<ContentItemData> contents)
    {
        ContentList = contents;
    }

    /// <summary>
    /// Each item takes the bullet visibility and brush as they stand at this call, so
    /// SetContentSyle must come first for a style to apply; later style changes leave built items
    /// unchanged.
    /// </summary>
    public void SetContent(List<string> contents)
    {
        // The new collection is assigned before it is filled, so bindings see one ContentList
        // change followed by collection-change events.
        ContentList = new ObservableCollection<ContentItemData>();
        foreach (var text in contents)
        {
            ContentList.Add(new ContentItemData{Content = text, ButlletedVisble = UseBulleted, ContentBrush = Brush});
        }
        
    }

    public void SetContentSyle(DialogContentStyle contentStyle)
    {
        _contentStyle = contentStyle;
    }

    public void SetHyperlink(string textDisplay, string hyperlink) { 
        DisplayText = textDisplay;
        LinkStr = hyperlink;
    }

    private void OnHyperLinkClick()
    {
        // With no link there is nothing to open, so the click does nothing.
        if (LinkStr == null || LinkStr == string.Empty) return;

        // UseShellExecute hands the string to the shell, which opens it with its default handler,
        // such as a browser for a web address.
        Process.Start(new ProcessStartInfo
        {
            FileName = LinkStr, 
            UseShellExecute = true
        });
    }

    public void SetHyperLinkCommand(Action customAction)
    {
        HyperLinkCommand = new RelayCommand(customAction);
    }

    public void SetOKCommand(Action customAction)
    {
        // Replacing OkCommand means the base OnOkClick no longer runs, so DlgResult is not set and
        // this command does not close the window itself.
        OkCommand = new RelayCommand(customAction);
    }

    public void SetOKButtonStr(string content)
    {
        OkBtnStr = content;
    }

    public void SetCancelButtonStr(string content)
    {
        CancelBtnStr = content;
    }
}
