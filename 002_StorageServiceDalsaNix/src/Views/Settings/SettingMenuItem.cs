/*
 * Image radio button used as a settings menu entry. It adds a string ShowImg dependency property
 * whose default is the text "False", not a bool.
 */
using StorageService.DalsaNix.UserControls;
using System.Windows;

namespace StorageService.DalsaNix.Views.Settings
{
    public class SettingMenuItem : ImageRadioButton
    {
        public static readonly DependencyProperty ShowImgProperty;
        static SettingMenuItem()
        {
            ShowImgProperty = DependencyProperty.Register("ShowImg", typeof(string), typeof(SettingMenuItem), new PropertyMetadata("False"));
            // Reuses the ImageRadioButton default style key, so this item gets that control's
            // default style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SettingMenuItem), new FrameworkPropertyMetadata(typeof(ImageRadioButton)));
        }

        public string ShowImg
        {
            get { return (string)GetValue(ShowImgProperty); }
            set { SetValue(ShowImgProperty, value); }
        }
    }
}
