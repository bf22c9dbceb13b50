/*
 * Window that shows NoticePage, resolved from the Ioc container, in its navigation frame and
 * re-centres itself on the screen each time it becomes visible.
 */
using System.Windows;

using CommunityToolkit.Mvvm.DependencyInjection;
using StorageService.UICore.Services;

namespace StorageService.DalsaNix.Views.Notice;
public partial class NoticeWindow : DalsaNixWindowBase
{
    public NoticeWindow()
    {
        InitializeComponent();
        var instance = Ioc.Default.GetService<NoticePage>();
        navframe.Navigate(instance);

        IsVisibleChanged += OnVisibleChanged;
    }

    private void OnVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        // IsVisibleChanged also fires on hiding, so only the shown case re-centres.
        if (IsVisible)
        {
            WindowUtility.CenterWindowOnScreen(this);
        }
    }
}
