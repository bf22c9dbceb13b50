/*
 * Turns a bound URI string into a BitmapImage for use as an image source; any other value, null
 * included, is returned unchanged.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace StorageService.UICore.Converters
{
    public class ImageUriStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string imageUriString)
            {
                // A malformed string can make the Uri constructor throw instead of yielding no
                // image.
                BitmapImage image = new(new Uri(imageUriString, UriKind.RelativeOrAbsolute));
                return image;
            }

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
