/*
 * A TextBox with one extra string dependency property for placeholder text, defaulting to empty.
 * This class only stores the value; nothing here draws it.
 */
using System.Windows;
using System.Windows.Controls;

namespace StorageService.DalsaNix.Controls
{
    public class PlaceHoderTextBox : TextBox
    {
        public static readonly DependencyProperty PlaceHolderTextProperty = DependencyProperty.Register(
            nameof(PlaceHolderText), typeof(string), typeof(PlaceHoderTextBox), new PropertyMetadata(string.Empty));

        public PlaceHoderTextBox()
        {

        }

        /// <summary>
        /// Plain CLR wrapper over the dependency property, so XAML bindings and styles can reach
        /// it.
        /// </summary>
        public string PlaceHolderText
        {
            get => (string)GetValue(PlaceHolderTextProperty);
            set => SetValue(PlaceHolderTextProperty, value);
        }
    }
}
