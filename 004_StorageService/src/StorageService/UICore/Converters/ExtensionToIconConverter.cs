/*
 * Turns a file extension bound from the UI into the pack URI string of the icon image for that
 * kind of file. Convert lowercases the incoming string with the invariant culture and looks it up
 * in a static table keyed by extension with its leading dot. Anything not found gets the generic
 * etc.png icon, including null, non-string values and extensions written without a dot. The table
 * is built once per type and shared by every instance. The converter only works one way, since
 * ConvertBack throws.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;

namespace StorageService.UICore.Converters
{
    /// <summary>
    /// Declared without an access modifier, so it is internal to this assembly; it keeps no
    /// per-instance state, so one instance can serve any number of bindings.
    /// </summary>
    class ExtensionToIconConverter : IValueConverter
    {
        /// <summary>
        /// Returns a string, not an image object, so the binding target has to accept or convert
        /// that URI string. The value is expected to be the extension itself, such as ".JPG", not a
        /// full file name: "photo.jpg" is looked up whole, misses every key and falls to the
        /// default icon.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // ToLowerInvariant ignores the current culture, so under a Turkish culture ".ICO"
            // still becomes ".ico" rather than ".ıco" with a dotless i.
            string? extension = (value as string)?.ToLowerInvariant();

            // The null check guards the lookup, because Dictionary throws on a null key. Matching
            // is case-sensitive because the table uses the default string comparer, which is why
            // the lowering above matters: ".PnG" becomes ".png" and resolves to image.png, while
            // the raw ".PnG" would miss. An empty string passes the null check but matches no key.
            if (extension != null && _extToFileIconPath.ContainsKey(extension))
            {
                // Several extensions share one path, so the result tells only the group; for
                // example ".tiff" and ".raw" both return ps.png.
                return _extToFileIconPath[extension];
            }
            else
            {
                // Fallback for every miss: unknown extensions such as ".log", extensions without
                // the leading dot such as "pdf", empty strings and values that were not strings at
                // all. Returning a real icon path here, rather than DependencyProperty.UnsetValue,
                // means the bound element always gets some icon.
                return @"pack://application:,,,/Images/FileType/etc.png";
            }
        }

        /// <summary>
        /// Only Convert is supported; a TwoWay or OneWayToSource binding that pushes a value back
        /// through this converter would throw NotImplementedException.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Keys must be lowercase and start with a dot to match the lowered input and the form
        /// Path.GetExtension produces. The collection initializer calls Add, so listing an
        /// extension twice throws while the static field is initialized, which shows up as a
        /// TypeInitializationException on first use of the class. The FileNameToFileTypeConverter
        /// table holds the same extensions in the same groups. Changing one table without the other
        /// makes a file's icon and its FileType disagree. Values are pack URIs into the
        /// application's own Images/FileType resources.
        /// </summary>
        private static readonly Dictionary<string, string> _extToFileIconPath = new()
        {
            { ".bmp", @"pack://application:,,,/Images/FileType/image.png" },
            { ".cdr", @"pack://application:,,,/Images/FileType/image.png" },
            { ".dwg", @"pack://application:,,,/Images/FileType/image.png" },
            { ".dxf", @"pack://application:,,,/Images/FileType/image.png" },
            { ".emf", @"pack://application:,,,/Images/FileType/image.png" },
            { ".gif", @"pack://application:,,,/Images/FileType/image.png" },
            { ".heic", @"pack://application:,,,/Images/FileType/image.png" },
            { ".heif", @"pack://application:,,,/Images/FileType/image.png" },
            { ".jp2", @"pack://application:,,,/Images/FileType/image.png" },
            { ".jpeg", @"pack://application:,,,/Images/FileType/image.png" },
            { ".jpg", @"pack://application:,,,/Images/FileType/image.png" },
            { ".nef", @"pack://application:,,,/Images/FileType/image.png" },
            { ".png", @"pack://application:,,,/Images/FileType/image.png" },
            { ".ref", @"pack://application:,,,/Images/FileType/image.png" },
            { ".scr", @"pack://application:,,,/Images/FileType/image.png" },
            { ".svg", @"pack://application:,,,/Images/FileType/image.png" },
            { ".tgf", @"pack://application:,,,/Images/FileType/image.png" },
            { ".webp", @"pack://application:,,,/Images/FileType/image.png" },
            { ".ai", @"pack://application:,,,/Images/FileType/ai.png" },
            { ".psd", @"pack://application:,,,/Images/FileType/ps.png" },
            { ".pcx", @"pack://application:,,,/Images/FileType/ps.png" },
            { ".tga", @"pack://application:,,,/Images/FileType/ps.png" },
            { ".psp", @"pack://application:,,,/Images/FileType/ps.png" },
            { ".tif", @"pack://application:,,,/Images/FileType/ps.png" },
            { ".eps", @"pack://application:,,,/Images/FileType/ps.png" },
            { ".ico", @"pack://application:,,,/Images/FileType/ps.png" },
            { ".pdd", @"pack://application:,,,/Images/FileType/ps.png" },
            { ".raw", @"pack://application:,,,/Images/FileType/ps.png" },
            { ".orf", @"pack://application:,,,/Images/FileType/ps.png" },
            { ".crw", @"pack://application:,,,/Images/FileType/ps.png" },
            { ".srf", @"pack://application:,,,/Images/FileType/ps.png" },
            { ".cr2", @"pack://application:,,,/Images/FileType/ps.png" },
            { ".dcr", @"pack://application:,,,/Images/FileType/ps.png" },
            { ".erf", @"pack://application:,,,/Images/FileType/ps.png" },
            { ".nrw", @"pack://application:,,,/Images/FileType/ps.png" },
            { ".dng", @"pack://application:,,,/Images/FileType/ps.png" },
            { ".pic", @"pack://application:,,,/Images/FileType/ps.png" },
            { ".tiff", @"pack://application:,,,/Images/FileType/ps.png" },
            { ".3g2", @"pack://application:,,,/Images/FileType/mp4.png" },
            { ".3gp", @"pack://application:,,,/Images/FileType/mp4.png" },
            { ".asf", @"pack://application:,,,/Images/FileType/mp4.png" },
            { ".avi", @"pack://application:,,,/Images/FileType/mp4.png" },
            { ".flv", @"pack://application:,,,/Images/FileType/mp4.png" },
            { ".k3g", @"pack://application:,,,/Images/FileType/mp4.png" },
            { ".m1v", @"pack://application:,,,/Images/FileType/mp4.png" },
            { ".m2v", @"pack://application:,,,/Images/FileType/mp4.png" },
            { ".mkv", @"pack://application:,,,/Images/FileType/mp4.png" },
            { ".mov", @"pack://application:,,,/Images/FileType/mp4.png" },
            { ".mp4", @"pack://application:,,,/Images/FileType/mp4.png" },
            { ".mpeg", @"pack://application:,,,/Images/FileType/mp4.png" },
            { ".mpg", @"pack://application:,,,/Images/FileType/mp4.png" },
            { ".mts", @"pack://application:,,,/Images/FileType/mp4.png" },
            { ".rm", @"pack://application:,,,/Images/FileType/mp4.png" },
            { ".skm", @"pack://application:,,,/Images/FileType/mp4.png" },
            { ".ts", @"pack://application:,,,/Images/FileType/mp4.png" },
            { ".webm", @"pack://application:,,,/Images/FileType/mp4.png" },
            { ".wmv", @"pack://application:,,,/Images/FileType/mp4.png" },
            { ".fla", @"pack://application:,,,/Images/FileType/fl.png" },
            { ".swf", @"pack://application:,,,/Images/FileType/fl.png" },
            { ".aac", @"pack://application:,,,/Images/FileType/mp3.png" },
            { ".ac3", @"pack://application:,,,/Images/FileType/mp3.png" },
            { ".amr", @"pack://application:,,,/Images/FileType/mp3.png" },
            { ".cda", @"pack://application:,,,/Images/FileType/mp3.png" },
            { ".m4a", @"pack://application:,,,/Images/FileType/mp3.png" },
            { ".mid", @"pack://application:,,,/Images/FileType/mp3.png" },
            { ".mmf", @"pack://application:,,,/Images/FileType/mp3.png" },
            { ".mp2", @"pack://application:,,,/Images/FileType/mp3.png" },
            { ".mp3", @"pack://application:,,,/Images/FileType/mp3.png" },
            { ".ogg", @"pack://application:,,,/Images/FileType/mp3.png" },
            { ".ra", @"pack://application:,,,/Images/FileType/mp3.png" },
            { ".rmi", @"pack://application:,,,/Images/FileType/mp3.png" },
            { ".wav", @"pack://application:,,,/Images/FileType/mp3.png" },
            { ".wma", @"pack://application:,,,/Images/FileType/mp3.png" },
            { ".rtf", @"pack://application:,,,/Images/FileType/txt.png" },
            { ".txt", @"pack://application:,,,/Images/FileType/txt.png" },
            { ".gul", @"pack://application:,,,/Images/FileType/txt.png" },
            { ".nfrm", @"pack://application:,,,/Images/FileType/txt.png" },
            { ".nppt", @"pack://application:,,,/Images/FileType/txt.png" },
            { ".nxls", @"pack://application:,,,/Images/FileType/txt.png" },
            { ".ndoc", @"pack://application:,,,/Images/FileType/txt.png" },
            { ".pdf", @"pack://application:,,,/Images/FileType/pdf.png" },
            { ".doc", @"pack://application:,,,/Images/FileType/word.png" },
            { ".docx", @"pack://application:,,,/Images/FileType/word.png" },
            { ".ppt", @"pack://application:,,,/Images/FileType/ppt.png" },
            { ".pptx", @"pack://application:,,,/Images/FileType/ppt.png" },
            { ".xls", @"pack://application:,,,/Images/FileType/excel.png" },
            { ".xlsx", @"pack://application:,,,/Images/FileType/excel.png" },
            { ".csv", @"pack://application:,,,/Images/FileType/excel.png" },
            { ".hwp", @"pack://application:,,,/Images/FileType/hangul.png" },
            { ".hwpx", @"pack://application:,,,/Images/FileType/hangul.png" },
            { ".xml", @"pack://application:,,,/Images/FileType/gul.png" },
            { ".eml", @"pack://application:,,,/Images/FileType/eml.png" },
            { ".htm", @"pack://application:,,,/Images/FileType/html.png" },
            { ".html", @"pack://application:,,,/Images/FileType/html.png" },
            { ".001", @"pack://application:,,,/Images/FileType/zip.png" },
            { ".7z", @"pack://application:,,,/Images/FileType/zip.png" },
            { ".ace", @"pack://application:,,,/Images/FileType/zip.png" },
            { ".alz", @"pack://application:,,,/Images/FileType/zip.png" },
            { ".arc", @"pack://application:,,,/Images/FileType/zip.png" },
            { ".arj", @"pack://application:,,,/Images/FileType/zip.png" },
            { ".b64", @"pack://application:,,,/Images/FileType/zip.png" },
            { ".bh", @"pack://application:,,,/Images/FileType/zip.png" },
            { ".bhx", @"pack://application:,,,/Images/FileType/zip.png" },
            { ".bin", @"pack://application:,,,/Images/FileType/zip.png" },
            { ".bz2", @"pack://application:,,,/Images/FileType/zip.png" },
            { ".cab", @"pack://application:,,,/Images/FileType/zip.png" },
            { ".ear", @"pack://application:,,,/Images/FileType/zip.png" },
            { ".egg", @"pack://application:,,,/Images/FileType/zip.png" },
            { ".enc", @"pack://application:,,,/Images/FileType/zip.png" },
            { ".gz", @"pack://application:,,,/Images/FileType/zip.png" },
            { ".ha", @"pack://application:,,,/Images/FileType/zip.png" },
            { ".hqx", @"pack://application:,,,/Images/FileType/zip.png" },
            { ".ice", @"pack://application:,,,/Images/FileType/zip.png" },
            { ".iso", @"pack://application:,,,/Images/FileType/zip.png" },
            { ".jar", @"pack://application:,,,/Images/FileType/zip.png" },
            { ".lcd", @"pack://application:,,,/Images/FileType/zip.png" },
            { ".lha", @"pack://application:,,,/Images/FileType/zip.png" },
            { ".lzh", @"pack://application:,,,/Images/FileType/zip.png" },
            { ".mim", @"pack://application:,,,/Images/FileType/zip.png" },
            { ".pak", @"pack://application:,,,/Images/FileType/zip.png" },
            { ".rar", @"pack://application:,,,/Images/FileType/zip.png" },
            { ".tar", @"pack://application:,,,/Images/FileType/zip.png" },
            { ".tgz", @"pack://application:,,,/Images/FileType/zip.png" },
            { ".uu", @"pack://application:,,,/Images/FileType/zip.png" },
            { ".uue", @"pack://application:,,,/Images/FileType/zip.png" },
            { ".war", @"pack://application:,,,/Images/FileType/zip.png" },
            { ".xxe", @"pack://application:,,,/Images/FileType/zip.png" },
            { ".z", @"pack://application:,,,/Images/FileType/zip.png" },
            { ".zip", @"pack://application:,,,/Images/FileType/zip.png" },
            { ".zoo", @"pack://application:,,,/Images/FileType/zip.png" },
            { ".exe", @"pack://application:,,,/Images/FileType/exe.png" }
        };
    }
}
