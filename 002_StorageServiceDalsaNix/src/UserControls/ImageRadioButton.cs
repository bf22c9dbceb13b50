using System.Windows;
using System.Windows.Controls;

// Default styles of this assembly's controls are in Themes/Generic.xaml.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

namespace StorageService.DalsaNix.UserControls;

/// <summary>
/// A radio button drawn as a menu entry by its default style in Themes/Generic.xaml, which
/// SettingMenuItem reuses.
/// </summary>
public class ImageRadioButton : RadioButton
{
    static ImageRadioButton()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(ImageRadioButton), new FrameworkPropertyMetadata(typeof(ImageRadioButton)));
    }
}
