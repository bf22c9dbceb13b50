/*
 * Supplies text-encoding helpers and wrappers around the kernel32 private-profile functions for
 * reading and writing INI values. The INI readers fall back to the caller's default when the path
 * is empty, the file is absent or an exception occurs. The integer variants format and parse their
 * values through the string variants.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace CalriRen;

public class GeneralLibrary
{
    [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern int GetPrivateProfileString(string lpAppName, string lpKeyName, string lpDefault, StringBuilder lpReturnedString, int nSize, string lpFileName);

    [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern bool WritePrivateProfileString(string lpAppName, string lpKeyName, string? lpString, string lpFileName);

    /// <summary>
    /// Returns the UTF-8 bytes with no terminator, and the span wraps the newly created array.
    /// </summary>
    public static ReadOnlySpan<byte> StringToU8String(string? str)
    {
        ArgumentNullException.ThrowIfNull(str);
        return Encoding.UTF8.GetBytes(str);
    }

    public static string UnicodeBytesToString(byte[]? data)
    {
        if (data == null || data.Length == 0)
        {
            return string.Empty;
        }

        // Checks only even offsets, so a zero byte inside one UTF-16 code unit, such as the high
        // byte of 'A', is not mistaken for the end.
        int terminatorIndex = -1;
        for (int i = 0; i < data.Length - 1; i += 2)
        {
            if (data[i] == 0 && data[i + 1] == 0)
            {
                terminatorIndex = i;
                break;
            }
        }

        if (terminatorIndex >= 0)
        {
            // Drops the null character and everything after it, including any trailing zero
            // padding.
            data = data[..terminatorIndex];
        }

        return Encoding.Unicode.GetString(data);
    }

    public static string ReadINIString(string iniPath, string appName, string keyName, string defaultValue = "")
    {
        if (string.IsNullOrEmpty(iniPath))
        {
            return defaultValue;
        }

        try
        {
            string fullPath = Path.GetFullPath(iniPath);
            if (!File.Exists(fullPath))
            {
                return defaultValue;
            }

            // The buffer holds 32768 characters, and the API truncates a longer value to fit.
            StringBuilder stringBuilder = new StringBuilder(32768);
            GetPrivateProfileString(appName, keyName, defaultValue, stringBuilder, 32768, fullPath);
            return stringBuilder.ToString();
        }
        catch (Exception)
        {
            return defaultValue;
        }
    }

    public static long ReadINIInt(string iniPath, string appName, string keyName, long defaultValue = 0L)
    {
        // The default is passed as text so that a missing key comes back as the same number and
        // parses back to it.
        string text = ReadINIString(iniPath, appName, keyName, defaultValue.ToString());
        if (long.TryParse(text, out var result))
        {
            return result;
        }

        return defaultValue;
    }

    public static bool WriteINIString(string iniPath, string appName, string keyName, string? value)
    {
        if (string.IsNullOrEmpty(iniPath))
        {
            return false;
        }

        try
        {
            // The parent folder is created first so the profile API can create the file in a
            // folder that does not yet exist.
            string directoryName = Path.GetDirectoryName(iniPath);
            if (!string.IsNullOrEmpty(directoryName) && !Directory.Exists(directoryName))
            {
                Directory.CreateDirectory(directoryName);
            }

            string fullPath = Path.GetFullPath(iniPath);
            // A null value is passed through unchanged, and the profile API then deletes the key
            // from the section.
            return WritePrivateProfileString(appName, keyName, value, fullPath);
        }
        catch (Exception)
        {
            return false;
        }
    }

    public static bool WriteINIInt(string iniPath, string appName, string keyName, long value)
    {
        return WriteINIString(iniPath, appName, keyName, value.ToString());
    }
}
