/*
 * Wraps a bound string in a Uri accepted as either relative or absolute; non-string values yield
 * DependencyProperty.UnsetValue, and the conversion is one-way.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace StorageService.UICore.Converters
{
    public class UriTypeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string text)
            {
                // RelativeOrAbsolute accepts "Images/a.png" as well as a full URI, but a malformed
                // string can still make the constructor throw.
                var result = new Uri(text, UriKind.RelativeOrAbsolute);
                return result;
            }
            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
