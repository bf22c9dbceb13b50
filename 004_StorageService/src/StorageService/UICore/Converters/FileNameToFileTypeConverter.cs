/*
 * Classifies a bound path as one of the FileType values the UI uses. An existing directory becomes
 * Mydrive_normal; anything else is classified by its lowercased extension through a static table,
 * with Etc for extensions the table lacks. The directory test touches the file system on every
 * conversion. A failure there is logged through the ILoggerService resolved from the Ioc.Default
 * container rather than breaking the binding. Values that are not strings yield
 * DependencyProperty.UnsetValue, and the converter is one-way.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using CalriRen.NLogger;
using StorageService.UICore.Models.Enum;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Data;

namespace StorageService.UICore.Converters
{
    public class FileNameToFileTypeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string fileName)
            {
                // The extension is taken before the file system check, so it is ready for the
                // lookup whichever way that check ends. Path.GetExtension returns the text from
                // the last dot, dot included, or an empty string when there is none: "Report.PDF"
                // gives ".pdf" and "README" gives "".
                string ext = Path.GetExtension(fileName).ToLowerInvariant();

                try
                {
                    // Directory status outranks the extension: a folder named "photos.zip" that
                    // exists on disk returns Mydrive_normal, not Zip. Path.Exists is checked
                    // first, so a path that does not exist goes straight to the extension lookup
                    // instead of making File.GetAttributes throw. A relative path is resolved
                    // against the process's current directory. The bit mask is needed because
                    // attributes combine several flags, such as Directory together with Hidden.
                    if (Path.Exists(fileName) && (File.GetAttributes(fileName) & FileAttributes.Directory) == FileAttributes.Directory)
                    {
                        return FileType.Mydrive_normal;
                    }
                }
                catch (Exception ex)
                {
                    // Errors such as denied access are logged and swallowed, and classification
                    // falls back to the extension. GetRequiredService throws when no
                    // ILoggerService is registered, and in that case an exception escapes the
                    // converter.
                    Ioc.Default.GetRequiredService<ILoggerService>().Error(ex.Message, false);
                }

                // One lookup decides the result: ".pdf" returns Pdf, while an empty extension or
                // one missing from the table, such as ".log", ends in Etc.
                if (_extToFileType.TryGetValue(ext, out FileType type))
                {
                    return type;
                }
                else
                {
                    return FileType.Etc;
                }
            }
            // UnsetValue tells WPF the converter produced no value, so the binding uses its
            // FallbackValue or the target's default. Null lands here too, since a null value does
            // not match the string pattern.
            return DependencyProperty.UnsetValue;
        }

        /// <summary>
        /// Only Convert is implemented; a binding that writes back through this converter throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Keys are lowercase and dot-prefixed to match the normalized extension, and listing one
        /// twice would throw while the static field is initialized. The extensions and groupings
        /// match the icon table in ExtensionToIconConverter, so the two should change together.
        /// </summary>
        private static readonly Dictionary<string, FileType> _extToFileType = new()
        {
            { ".bmp", FileType.Image },
            { ".cdr", FileType.Image },
            { ".dwg", FileType.Image },
            { ".dxf", FileType.Image },
            { ".emf", FileType.Image },
            { ".gif", FileType.Image },
            { ".heic", FileType.Image },
            { ".heif", FileType.Image },
            { ".jp2", FileType.Image },
            { ".jpeg", FileType.Image },
            { ".jpg", FileType.Image },
            { ".nef", FileType.Image },
            { ".png", FileType.Image },
            { ".ref", FileType.Image },
            { ".scr", FileType.Image },
            { ".svg", FileType.Image },
            { ".tgf", FileType.Image },
            { ".webp", FileType.Image },
            { ".ai", FileType.Ai },
            { ".psd", FileType.Ps },
            { ".pcx", FileType.Ps },
            { ".tga", FileType.Ps },
            { ".psp", FileType.Ps },
            { ".tif", FileType.Ps },
            { ".eps", FileType.Ps },
            { ".ico", FileType.Ps },
            { ".pdd", FileType.Ps },
            { ".raw", FileType.Ps },
            { ".orf", FileType.Ps },
            { ".crw", FileType.Ps },
            { ".srf", FileType.Ps },
            { ".cr2", FileType.Ps },
            { ".dcr", FileType.Ps },
            { ".erf", FileType.Ps },
            { ".nrw", FileType.Ps },
            { ".dng", FileType.Ps },
            { ".pic", FileType.Ps },
            { ".tiff", FileType.Ps },
            { ".3g2", FileType.Mp4 },
            { ".3gp", FileType.Mp4 },
            { ".asf", FileType.Mp4 },
            { ".avi", FileType.Mp4 },
            { ".flv", FileType.Mp4 },
            { ".k3g", FileType.Mp4 },
            { ".m1v", FileType.Mp4 },
            { ".m2v", FileType.Mp4 },
            { ".mkv", FileType.Mp4 },
            { ".mov", FileType.Mp4 },
            { ".mp4", FileType.Mp4 },
            { ".mpeg", FileType.Mp4 },
            { ".mpg", FileType.Mp4 },
            { ".mts", FileType.Mp4 },
            { ".rm", FileType.Mp4 },
            { ".skm", FileType.Mp4 },
            { ".ts", FileType.Mp4 },
            { ".webm", FileType.Mp4 },
            { ".wmv", FileType.Mp4 },
            { ".fla", FileType.Flash },
            { ".swf", FileType.Flash },
            { ".aac", FileType.Mp3 },
            { ".ac3", FileType.Mp3 },
            { ".amr", FileType.Mp3 },
            { ".cda", FileType.Mp3 },
            { ".m4a", FileType.Mp3 },
            { ".mid", FileType.Mp3 },
            { ".mmf", FileType.Mp3 },
            { ".mp2", FileType.Mp3 },
            { ".mp3", FileType.Mp3 },
            { ".ogg", FileType.Mp3 },
            { ".ra", FileType.Mp3 },
            { ".rmi", FileType.Mp3 },
            { ".wav", FileType.Mp3 },
            { ".wma", FileType.Mp3 },
            { ".rtf", FileType.Txt },
            { ".txt", FileType.Txt },
            { ".gul", FileType.Txt },
            { ".nfrm", FileType.Txt },
            { ".nppt", FileType.Txt },
            { ".nxls", FileType.Txt },
            { ".ndoc", FileType.Txt },
            { ".pdf", FileType.Pdf },
            { ".doc", FileType.Word },
            { ".docx", FileType.Word },
            { ".ppt", FileType.Ppt },
            { ".pptx", FileType.Ppt },
            { ".xls", FileType.Excel },
            { ".xlsx", FileType.Excel },
            { ".csv", FileType.Excel },
            { ".hwp", FileType.Hangul },
            { ".hwpx", FileType.Hangul },
            { ".xml", FileType.Gul },
            { ".eml", FileType.Email },
            { ".htm", FileType.Html },
            { ".html", FileType.Html },
            { ".001", FileType.Zip },
            { ".7z", FileType.Zip },
            { ".ace", FileType.Zip },
            { ".alz", FileType.Zip },
            { ".arc", FileType.Zip },
            { ".arj", FileType.Zip },
            { ".b64", FileType.Zip },
            { ".bh", FileType.Zip },
            { ".bhx", FileType.Zip },
            { ".bin", FileType.Zip },
            { ".bz2", FileType.Zip },
            { ".cab", FileType.Zip },
            { ".ear", FileType.Zip },
            { ".egg", FileType.Zip },
            { ".enc", FileType.Zip },
            { ".gz", FileType.Zip },
            { ".ha", FileType.Zip },
            { ".hqx", FileType.Zip },
            { ".ice", FileType.Zip },
            { ".iso", FileType.Zip },
            { ".jar", FileType.Zip },
            { ".lcd", FileType.Zip },
            { ".lha", FileType.Zip },
            { ".lzh", FileType.Zip },
            { ".mim", FileType.Zip },
            { ".pak", FileType.Zip },
            { ".rar", FileType.Zip },
            { ".tar", FileType.Zip },
            { ".tgz", FileType.Zip },
            { ".uu", FileType.Zip },
            { ".uue", FileType.Zip },
            { ".war", FileType.Zip },
            { ".xxe", FileType.Zip },
            { ".z", FileType.Zip },
            { ".zip", FileType.Zip },
            { ".zoo", FileType.Zip },
            { ".exe", FileType.Exe }
        };
    }
}
