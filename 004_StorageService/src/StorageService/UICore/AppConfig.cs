/*
 * Reads settings once, in the static constructor that runs on first use of the class. Three values
 * come from an INI file under the user's local application data folder, read through the Win32
 * GetPrivateProfileString call, and the UI language comes from a key under the current user's
 * registry hive. Every property has a private setter, so later changes to the file or registry are
 * not seen.
 */
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32;
using CalriRen.NLogger;

namespace StorageService.UICore
{
    public static class AppConfig
    {
        private static readonly string _configPath;

        public static string ServerMode { get; private set; }
        public static bool IsTestMenuOn { get; private set; }
        public static LogLevel LogLevel { get; private set; }

        public static string AppName { get; private set; } = "Northwind Files";
        public static string PipeName { get; private set; } = "NORTHWIND_FILES_UI";
        public static string PipeServerName { get; private set; } = "NorthwindFilesMain";
        /// <summary>
        /// Static initializers run in source order, so AppName already holds its initial value when
        /// this path is built.
        /// </summary>
        public static string AppRegistryPath { get; private set; } = $@"Software\Fabrikam\{AppName}";

        public static string AppLanguageCode { get; private set; } = "en-US";

        static AppConfig()
        {
            var localAppDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            _configPath = Path.Combine(localAppDataFolder, $@"{AppName}\Application.ini");

            // A missing file, section or key yields the given default, so without an INI the
            // values are Real, test menu off, and Information.
            ServerMode = GetPrivateProfileString("SERVER", "MODE", "Real", _configPath);
            // Only an exact Y enables the test menu; y or Yes leave it off.
            IsTestMenuOn = GetPrivateProfileString("DEV", "TEST_MENU", "N", _configPath) == "Y";
            // Matching is case-sensitive, so debug or any unknown name falls back to Information.
            LogLevel = GetPrivateProfileString("LOG", "UI_LOG_LEVEL", "Information", _configPath) switch
            {
                "Critical" => LogLevel.Critical,
                "Error" => LogLevel.Error,
                "Warning" => LogLevel.Warning,
                "Information" => LogLevel.Information,
                "Debug" => LogLevel.Debug,
                "Trace" => LogLevel.Trace,
                _ => LogLevel.Information
            };

            using var regkey = Registry.CurrentUser.OpenSubKey(AppRegistryPath);
            // A missing key and a missing value both give 1033; a value not stored as a 32-bit
            // integer makes the cast throw.
            var lang = (int)(regkey?.GetValue("lang_id", 1033) ?? 1033);
            if (regkey is not null)
            {
                // Codes other than these five keep the en-US default; for example, 1036 leaves
                // en-US.
                switch (lang)
                {
                    case 1028:
                        AppLanguageCode = "zh-TW";
                        break;
                    case 1033:
                        AppLanguageCode = "en-US";
                        break;
                    case 1041:
                        AppLanguageCode = "ja-JP";
                        break;
                    case 1042:
                        AppLanguageCode = "ko-KR";
                        break;
                    case 2052:
                        AppLanguageCode = "zh-CN";
                        break;
                }
            }
        }
        
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public static extern int GetPrivateProfileString(
            string section,
            string key,
            string def,
            StringBuilder retVal,
            int size,
            string filePath);


        private static string GetPrivateProfileString(string section, string key, string def, string filePath)
        {
            // Values longer than the 255-character buffer come back cut short; the copied length
            // is ignored.
            var retVal = new StringBuilder(255);
            GetPrivateProfileString(section, key, def, retVal, 255, filePath);
            return retVal.ToString();
        }
        
    }
}
