using Microsoft.Win32;
using System.Management;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Xml.Linq;

namespace CalriRen;

[SupportedOSPlatform("windows")]
public class NCommon
{
    /// <summary>
    /// Cached after the first call and always ends with a separator.
    /// </summary>
    private static string s_userAppDataLocalPath = string.Empty;

    public static string GetUserAppDataLocalPath(string SubName = "")
    {
        if (string.IsNullOrEmpty(s_userAppDataLocalPath))
        {
            s_userAppDataLocalPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + Path.DirectorySeparatorChar;
        }

        if (!string.IsNullOrEmpty(SubName))
        {
            return Path.Combine(s_userAppDataLocalPath, SubName);
        }

        return s_userAppDataLocalPath;
    }

    /// <summary>
    /// Resolves the console user's Local AppData by user name, SID and the ProfileList registry
    /// entry, so it works when the caller runs as another account; any failure or missing folder
    /// gives an empty string.
    /// </summary>
    public static string GetActiveUserAppDataLocalPath(string SubName = "")
    {
        try
        {
            string activeSessionUserName = GetActiveSessionUserName();
            if (string.IsNullOrEmpty(activeSessionUserName))
            {
                return string.Empty;
            }

            string sidByUserName = GetSidByUserName(activeSessionUserName);
            if (string.IsNullOrEmpty(sidByUserName))
            {
                return string.Empty;
            }

            string profilePathBySid = GetProfilePathBySid(sidByUserName);
            if (string.IsNullOrEmpty(profilePathBySid))
            {
                return string.Empty;
            }

            string text = Path.Combine(profilePathBySid, "AppData", "Local");
            if (Directory.Exists(text))
            {
                if (!string.IsNullOrEmpty(SubName))
                {
                    return Path.Combine(text, SubName);
                }

                return text + Path.DirectorySeparatorChar;
            }

            return string.Empty;
        }
        catch
        {
            return string.Empty;
        }
    }

    private static string? GetActiveSessionUserName()
    {
        using ManagementObjectSearcher managementObjectSearcher = new ManagementObjectSearcher("SELECT UserName FROM Win32_ComputerSystem");
        using ManagementObjectCollection managementObjectCollection = managementObjectSearcher.Get();
        foreach (ManagementBaseObject item in managementObjectCollection)
        {
            using (item)
            {
                string text = ((ManagementObject)item)["UserName"]?.ToString();
                if (!string.IsNullOrEmpty(text))
                {
                    int num = text.IndexOf('\\');
                    return (num < 0) ? text : text[(num + 1)..];
                }
            }
        }

        return string.Empty;
    }

    private static string? GetSidByUserName(string? userName)
    {
        // Backslashes and quotes are escaped to keep the name inside the WQL string literal.
        string query = "SELECT SID FROM Win32_UserAccount WHERE Name='" + userName.Replace("\\", "\\\\").Replace("'", "\\'") + "'";
        using (ManagementObjectSearcher managementObjectSearcher = new ManagementObjectSearcher(query))
        {
            using ManagementObjectCollection managementObjectCollection = managementObjectSearcher.Get();
            foreach (ManagementBaseObject item in managementObjectCollection)
            {
                using (item)
                {
                    string text = ((ManagementObject)item)["SID"]?.ToString();
                    if (!string.IsNullOrEmpty(text))
                    {
                        return text;
                    }
                }
            }

            // Falls back to NTAccount translation when WMI yields no SID, such as for some domain
            // accounts.
            try
            {
                NTAccount nTAccount = new NTAccount(userName);
                SecurityIdentifier securityIdentifier = (SecurityIdentifier)nTAccount.Translate(typeof(SecurityIdentifier));
                return securityIdentifier.Value;
            }
            catch
            {
                return string.Empty;
            }
        }
    }

    private static string? GetProfilePathBySid(string sid)
    {
        try
        {
            string name = "SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion\\ProfileList\\" + sid;
            using RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(name);
            if (registryKey != null)
            {
                string text = registryKey.GetValue("ProfileImagePath")?.ToString();
                if (!string.IsNullOrEmpty(text))
                {
                    // ProfileImagePath is stored with variables like %SystemDrive%, which must be
                    // expanded before use as a path.
                    return Environment.ExpandEnvironmentVariables(text);
                }
            }
        }
        catch
        {
        }

        return string.Empty;
    }

    /// <summary>
    /// Picks the largest unit from EB down to KB that bytes reaches; isNaturalNum forces a whole
    /// number.
    /// </summary>
    public static string? MakeByUnitString(long bytes, bool isNaturalNum = false)
    {
        string[] array = new string[6] { "EB", "PB", "TB", "GB", "MB", "KB" };
        // 1024^6, the size of one EB, still fits in a long; the divisor is divided by 1024 after
        // each unit.
        long num = (long)Math.Pow(1024.0, array.Length);
        for (int i = 0; i < array.Length; i++)
        {
            if (bytes >= num)
            {
                long num2 = bytes % num;
                if (num2 == 0L || isNaturalNum)
                {
                    return $"{bytes / num} {array[i]}";
                }

                // Remainder as a fraction of the unit, rounded to hundredths; 100 means it rounds
                // up to the next whole, 0 means it rounds down. For 1536 bytes,
                // (2000*512+1024)/20480 is 50, so "1.5 KB" is printed. Decimal keeps the products
                // of an EB remainder from overflowing.
                long num3 = (long)((2000m * num2 + num) / (20m * num));
                if (num3 == 100)
                {
                    return $"{bytes / num + 1} {array[i]}";
                }

                if (num3 == 0)
                {
                    return $"{bytes / num} {array[i]}";
                }

                return $"{(double)bytes / (double)num:0.##} {array[i]}";
            }

            num /= 1024;
        }

        return $"{bytes} Bytes";
    }

    private static readonly object s_lockForPCUniqueID = new object();

    private static string s_cachedID = string.Empty;

    /// <summary>
    /// Returns the MD5 of "model:serial" of the disk holding Local AppData; the pair is stored
    /// encrypted in an INI file and the result is cached for the process under a lock.
    /// </summary>
    public static string? GetAdvancedPCUniqueID()
    {
        lock (s_lockForPCUniqueID)
        {
            if (!string.IsNullOrEmpty(s_cachedID))
            {
                return s_cachedID;
            }

            string userAppDataLocalPath = GetUserAppDataLocalPath("NCommon");
            string path = Path.Combine(userAppDataLocalPath, "PCUniqueID.ini");
            if (!Directory.Exists(userAppDataLocalPath))
            {
                Directory.CreateDirectory(userAppDataLocalPath);
            }

            if (!File.Exists(path))
            {
                File.WriteAllText(path, string.Empty);
            }

            // The key comes from the file's creation time, so recreating or copying the file makes
            // the stored value unreadable and forces the disk to be queried again.
            DateTime creationTime = File.GetCreationTime(path);
            long value = creationTime.ToFileTime();
            byte[] data = BitConverter.GetBytes(value);
            ReadOnlySpan<byte> key = GeneralLibrary.StringToU8String(CryptographicLibrary.Base16_Encode(data));
            string text = GeneralLibrary.ReadINIString(path, "General", "Value");
            byte[]? data2 = null;
            try
            {
                data2 = CryptographicLibrary.Base64_Decode_AES_Decrypt(key, text);
            }
            catch
            {
            }

            string xml = GeneralLibrary.UnicodeBytesToString(data2);
            string xml2 = string.Empty;
            string xml3 = string.Empty;
            if (!string.IsNullOrEmpty(xml))
            {
                xml2 = ExtractXmlValue(xml, "Model");
                xml3 = ExtractXmlValue(xml, "SerialNumber");
            }

            // Any decrypt, parse or missing-field failure leads here to a fresh WMI lookup and a
            // rewrite of the stored value.
            if (string.IsNullOrEmpty(xml2) || string.IsNullOrEmpty(xml3))
            {
                xml2 = string.Empty;
                xml3 = string.Empty;
                DiskDriveInfo systemDiskDrive = GetSystemDiskDrive(path);
                if (systemDiskDrive != null)
                {
                    // Placeholders keep the ID stable when WMI returns no model or serial; if no
                    // disk is found at all both stay empty and the ID is the hash of ":".
                    xml2 = (string.IsNullOrEmpty(systemDiskDrive.Model) ? "No Model" : systemDiskDrive.Model.Trim());
                    xml3 = (string.IsNullOrEmpty(systemDiskDrive.SerialNumber) ? "No SerialNumber" : systemDiskDrive.SerialNumber.Trim());
                    string str = $"<DiskDrive>\r\n\t<Model>{xml2}</Model>\r\n\t<SerialNumber>{xml3}</SerialNumber>\r\n</DiskDrive>";
                    string text2 = CryptographicLibrary.AES_Encrypt_Base64_Encode(key, Encoding.Unicode.GetBytes(str));
                    GeneralLibrary.WriteINIString(path, "General", "Value", text2);
                }
            }

            string str2 = xml2 + ":" + xml3;
            s_cachedID = CryptographicLibrary.MD5(str2);
            return s_cachedID;
        }
    }

    /// <summary>
    /// Walks disk, partition and logical disk associations to find the physical drive whose volume
    /// matches the path's root, e.g. "C:".
    /// </summary>
    private static DiskDriveInfo? GetSystemDiskDrive(string filePath)
    {
        try
        {
            string text = Path.GetPathRoot(filePath)?.TrimEnd('\\');
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }

            using ManagementObjectSearcher managementObjectSearcher = new ManagementObjectSearcher("SELECT * FROM Win32_DiskDrive");
            using ManagementObjectCollection managementObjectCollection = managementObjectSearcher.Get();
            foreach (ManagementBaseObject item in managementObjectCollection)
            {
                using ManagementObject item2 = (ManagementObject)item;
                string text2 = item2["DeviceID"]?.ToString();
                if (string.IsNullOrEmpty(text2))
                {
                    continue;
                }

                string query = $"ASSOCIATORS OF {{Win32_DiskDrive.DeviceID='{text2}'}} WHERE AssocClass = Win32_DiskDriveToDiskPartition";
                using ManagementObjectSearcher managementObjectSearcher2 = new ManagementObjectSearcher(query);
                using ManagementObjectCollection managementObjectCollection2 = managementObjectSearcher2.Get();
                foreach (ManagementBaseObject item3 in managementObjectCollection2)
                {
                    using ManagementObject item4 = (ManagementObject)item3;
                    string text3 = item4["DeviceID"]?.ToString();
                    if (string.IsNullOrEmpty(text3))
                    {
                        continue;
                    }

                    string query2 = $"ASSOCIATORS OF {{Win32_DiskPartition.DeviceID='{text3}'}} WHERE AssocClass = Win32_LogicalDiskToPartition";
                    using ManagementObjectSearcher managementObjectSearcher3 = new ManagementObjectSearcher(query2);
                    using ManagementObjectCollection managementObjectCollection3 = managementObjectSearcher3.Get();
                    foreach (ManagementBaseObject item5 in managementObjectCollection3)
                    {
                        using ManagementObject managementObject = (ManagementObject)item5;
                        string text4 = managementObject["DeviceID"]?.ToString();
                        if (text4 == text)
                        {
                            return new DiskDriveInfo
                            {
                                Model = (item2["Model"]?.ToString() ?? string.Empty),
                                SerialNumber = (item2["SerialNumber"]?.ToString() ?? string.Empty)
                            };
                        }
                    }
                }
            }
        }
        catch (Exception)
        {
        }

        return null;
    }

    private static string ExtractXmlValue(string? xml, string tagName)
    {
        try
        {
            // Any parse error yields an empty string, which makes the caller rebuild the value.
            XDocument xDocument = XDocument.Parse(xml);
            return xDocument.Descendants(tagName).FirstOrDefault()?.Value ?? string.Empty;
        }
        catch (Exception)
        {
            return string.Empty;
        }
    }

    private class DiskDriveInfo
    {
        public string Model { get; set; } = string.Empty;

        public string SerialNumber { get; set; } = string.Empty;
    }
}
