/*
 * Three WPF value converters for bindings. FileType2Icon maps a FileType enum value to an icon
 * resource path string. TextToRowHeightConverter picks a row height by measuring a string's
 * rendered width. EnumConverter turns a value into a member of the enum type passed as the
 * converter parameter, or back into an int. The converters hold no state, so each call depends
 * only on its arguments, plus, for row height, the application's open windows.
 */
using StorageService.UICore.Models.Enum;
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace StorageService.UICore.Converters
{
    internal class FileType2Icon : IValueConverter // 파일 확장자를 아이콘으로 변경시켜준다.
    {
        public object? Convert(object? value, Type? targetType, object? parameter, CultureInfo? culture)
        {
            // The value must be a boxed FileType. Each named member maps to its own PNG under
            // /Resources/Icons/FileType, and any other value, such as an undefined number cast to
            // FileType, takes the noimage path.
            var type = (FileType)value!;
            switch (type)
            {
                case FileType.Ai: return $"/Resources/Icons/FileType/ai.png";
                case FileType.Email: return $"/Resources/Icons/FileType/eml.png";
                case FileType.Emptyfile: return $"/Resources/Icons/FileType/emptyfile.png";
                case FileType.Etc: return $"/Resources/Icons/FileType/etc.png";
                case FileType.Excel: return $"/Resources/Icons/FileType/excel.png";
                case FileType.Exe: return $"/Resources/Icons/FileType/exe.png";
                case FileType.Flash: return $"/Resources/Icons/FileType/fl.png";
                case FileType.Gul: return $"/Resources/Icons/FileType/gul.png";
                case FileType.Hangul: return $"/Resources/Icons/FileType/hangul.png";
                case FileType.Html: return $"/Resources/Icons/FileType/html.png";
                case FileType.Image: return $"/Resources/Icons/FileType/image.png";
                case FileType.Loading: return $"/Resources/Icons/FileType/loading.png";
                case FileType.Mp3: return $"/Resources/Icons/FileType/mp3.png";
                case FileType.Mp4: return $"/Resources/Icons/FileType/mp4.png";
                case FileType.Mydrive_link_inaccessible: return $"/Resources/Icons/FileType/mydrive_link_inaccessible.png";
                case FileType.Mydrive_normal: return $"/Resources/Icons/FileType/mydrive_normal.png";
                case FileType.Mydrive_share: return $"/Resources/Icons/FileType/mydrive_share.png";
                case FileType.Mylink: return $"/Resources/Icons/FileType/mylink.png";
                case FileType.Pdf: return $"/Resources/Icons/FileType/pdf.png";
                case FileType.Ppt: return $"/Resources/Icons/FileType/ppt.png";
                case FileType.Ps: return $"/Resources/Icons/FileType/ps.png";
                case FileType.Sharedrive_inaccessible: return $"/Resources/Icons/FileType/sharedrive_inaccessible.png";
                case FileType.Sharedrive_normal: return $"/Resources/Icons/FileType/sharedrive_normal.png";
                case FileType.Txt: return $"/Resources/Icons/FileType/txt.png";
                case FileType.Word: return $"/Resources/Icons/FileType/word.png";
                case FileType.Zip: return $"/Resources/Icons/FileType/zip.png";
                default: return $"/Resources/Icons/FileType/noimage.png";
            }
        }

        /// <summary>
        /// Conversion is one-way: ConvertBack gives null whatever is passed in.
        /// </summary>
        public object? ConvertBack(object? value, Type? targetType, object? parameter, CultureInfo? culture)
        {
            return null!;
        }
    }

    public class TextToRowHeightConverter : IValueConverter
    {
        public object? Convert(object? value, Type? targetType, object? parameter, CultureInfo? culture)
        {
            // The value must be a string, and the boxed int result depends only on the width test
            // in IsTextOverflow.
            var text = (string)value!;
            if (IsTextOverflow(text))
            {
                return 76; // 2줄일 때의 동적 높이
            }
            return 60; // 1줄일 때의 기본 높이
        }

        public object? ConvertBack(object? value, Type? targetType, object? parameter, CultureInfo? culture)
        {
            throw new NotSupportedException();
        }

        private bool IsTextOverflow(string textBlock)
        {
            // The DPI scale comes from the first open window whose Tag reads sync11OffWindow. With
            // no such window, a scale of 1 is used, which measures as at 96 DPI.
            var tray = Application.Current.Windows.Cast<Window>().FirstOrDefault(w => w.Tag?.ToString() == "sync11OffWindow");
            double dpi = 1;
            if (tray != null)
            {
                dpi = VisualTreeHelper.GetDpi(tray).PixelsPerDip;
            }

            // Every call measures in the same font family, size 14 and Display formatting mode, so
            // the threshold below matches only text rendered in that style. The brush colour has
            // no effect on width.
            var formattedText = new FormattedText
            (
                textBlock,
                CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                new Typeface(new FontFamily("Segoe UI"), FontStyles.Normal, FontWeights.Normal, FontStretches.Normal), // 폰트 설정
                14,
                new SolidColorBrush((Color)ColorConverter.ConvertFromString("#3F4247")),
                new NumberSubstitution(),
                TextFormattingMode.Display,
                dpi
            );

            // Width is in device-independent units. For example, a string measuring 340 gives true
            // and a row height of 76, while one measuring exactly 332 gives false and 60.
            return (formattedText.Width > 332);
        }
    }


    public class EnumConverter : IValueConverter
    {
        public object? Convert(object? value, Type? targetType, object? parameter, CultureInfo? culture)
        {
            Enum? enumValue = null!;
            // Without a Type parameter, Convert returns null and ConvertBack returns 0. With one,
            // Enum.Parse reads the value's string form, which may be a member name or a numeric
            // string, and throws if it matches neither.
            if (parameter is Type)
            {
                enumValue = (Enum)Enum.Parse((Type)parameter!, value!.ToString() !);
            }
            return enumValue!;
        }

        public object? ConvertBack(object? value, Type? targetType, object? parameter, CultureInfo? culture)
        {
            int result = 0;
            if (parameter is Type)
            {
                // For an int-backed enum where Green = 2, an input of "Green" comes back as 2.
                result = (Int32)Enum.Parse((Type)parameter!, value!.ToString()!);
            }
            return result;
        }
    }
}
