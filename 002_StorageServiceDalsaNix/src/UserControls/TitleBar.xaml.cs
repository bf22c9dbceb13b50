using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace StorageService.DalsaNix.UserControls;

/// <summary>
/// The title row of a borderless window: its title, a close button, and dragging.
/// </summary>
public partial class TitleBar : UserControl
{
    /// <summary>
    /// The window the close button closes; without it, the window that holds the bar.
    /// </summary>
    public Window? Wnd { get; set; }

    /// <summary>
    /// Runs before closing: false keeps the window open, true lets it close.
    /// </summary>
    public Func<bool>? OnCloseCallback { get; set; }

    public TitleBar()
    {
        InitializeComponent();
    }

    private void TitleBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        (Wnd ?? Window.GetWindow(this))?.DragMove();
    }

    private void CloseButton_Click(object sender, RoutedEventArgs e)
    {
        if (OnCloseCallback?.Invoke() == false)
            return;

        // A callback that already closed or hid the window leaves nothing to close.
        var window = Wnd ?? Window.GetWindow(this);
        if (window?.IsVisible == true)
            window.Close();
    }
}
