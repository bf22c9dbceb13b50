/*
 * Swaps each ASCII hyphen in bound text for a non-breaking hyphen, so line wrapping does not split
 * a word there; non-string values yield DependencyProperty.UnsetValue.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace StorageService.UICore.Converters
{
    public class NonBreakingWordConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string text)
            {
                return text.Replace('-', '‑');
            }
            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
