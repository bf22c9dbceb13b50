/*
 * Window for editing a virtual drive through VirtualDriveViewModel. It limits text input to ASCII
 * letters, digits and spaces by filtering typed text, pasted text and IME keys. SetParent lets a
 * caller set the owner window.
 */
using StorageService.UICore.ViewModels.Settings;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace StorageService.DalsaNix.Views.Settings
{
    /// <summary>
    /// VirtualDriveWindows.xaml 的交互逻辑
    /// </summary>
    public partial class VirtualDriveWindows : DalsaNixWindowBase
    {
        private VirtualDriveViewModel viewModel;
        public VirtualDriveWindows(VirtualDriveViewModel data)
        {
            InitializeComponent();
            DataContext = viewModel = data;
            PreferClose = true;
        }
        public void SetParent(Window parent)
        {
            Owner = parent;
        }

        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !IsAllowedCharacter(e.Text);
        }
        private void TextBox_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            if (e.DataObject.GetDataPresent(typeof(string)))
            {
                string text = (string)e.DataObject.GetData(typeof(string));

                // A paste containing any disallowed character is cancelled as a whole, and data
                // that is not a string is never pasted.
                if (!IsAllowedCharacter(text))
                {
                    e.CancelCommand();
                }
            }
            else
            {
                e.CancelCommand();
            }
        }
        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // IME composition keys are swallowed so that input methods cannot insert characters
            // that bypass the text filter.
            if (e.Key == Key.ImeProcessed || e.Key == Key.KanaMode || e.Key == Key.KanjiMode)
            {
                e.Handled = true;
            }
        }
        private bool IsAllowedCharacter(string text)
        {
            // The pattern matches any character outside the allowed set. An empty string has no
            // match, so it is allowed.
            return !Regex.IsMatch(text, "[^a-zA-Z0-9 ]");
        }
    }
}
