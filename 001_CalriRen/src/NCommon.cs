/*
 * Resolves per-user local AppData folders, including that of the interactively logged-on user,
 * which is found through WMI and the registry profile list. It also formats byte counts in binary
 * units and derives a cached machine identifier. The identifier is the MD5 of the system disk's
 * model and serial number. Those values are stored AES-encrypted in an INI file under local
 * AppData, keyed by that file's creation time, so later runs read them back instead of querying
 * WMI. A lock and a static field make each process compute the identifier once.
 */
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
    /// Filled on first use and ending in a separator, so later calls skip the folder lookup.
    /// </summary>
    private static string s_userAppDataLocalPath = string.Empty;

    public static string GetUserAppDataLocalPath(string SubName = "")
    {
        if (string.IsNullOrEmpty(s_userAppDataLocalPath))
        {
            s_userAppDataLocalPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + Path.DirectorySeparatorChar;
        }

        // Path.Combine adds no trailing separator, so a sub-path result does not end in one, while
        // the bare path does.
        if (!string.IsNullOrEmpty(SubName))
        {
            return Path.Combine(s_userAppDataLocalPath, SubName);
        }

        return s_userAppDataLocalPath;
    }

    /// <summary>
    /// Walks from the active session's user name to its SID, then to the profile folder recorded in
    /// the registry. It returns an empty string as soon as any step yields nothing or throws.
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

            // Only the AppData\Local folder inside the profile folder is checked; if it is
            // missing, the result is empty.
            string text = Path.Combine(profilePathBySid, "AppData", "Local");
            if (Directory.Exists(text))
            {
                if (!string.IsNullOrEmpty(SubName))
                {
                    return Path.Combine(text, SubName);
                }

                // Ends the bare path with a separator to match the shape GetUserAppDataLocalPath
                // returns.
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
                    int backslashIndex = text.IndexOf('\\');
                    return (backslashIndex < 0) ? text : text[(backslashIndex + 1)..];
                }
            }
        }

        return string.Empty;
    }

    private static string? GetSidByUserName(string? userName)
    {
        // Backslashes and single quotes are escaped for the WQL string literal before the name is
        // embedded in the query.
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

            // When WMI returns no SID, an NTAccount translation is tried instead; if that
            // translation fails, the result is an empty string.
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
            // Each profile's key under ProfileList is named by its SID, and the key's
            // ProfileImagePath value holds the profile folder.
            string name = "SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion\\ProfileList\\" + sid;
            using RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(name);
            if (registryKey != null)
            {
                string text = registryKey.GetValue("ProfileImagePath")?.ToString();
                if (!string.IsNullOrEmpty(text))
                {
                    // The stored path may contain environment variables such as %SystemDrive%,
                    // which are expanded here.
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
    /// Finds the largest binary unit that the value reaches, starting at EB (1024^6) and dividing
    /// by 1024 at each step.
    /// </summary>
    public static string? MakeByUnitString(long bytes, bool isNaturalNum = false)
    {
        string[] units = new string[6] { "EB", "PB", "TB", "GB", "MB", "KB" };
        // 1024^6 is exactly 2^60, so the double result converts to long without loss.
        long unitSize = (long)Math.Pow(1024.0, units.Length);
        for (int i = 0; i < units.Length; i++)
        {
            if (bytes >= unitSize)
            {
                long remainder = bytes % unitSize;
                // Exact multiples, or any value when isNaturalNum is set, print the truncated
                // whole count: for example, 1536 bytes gives "1 KB" with isNaturalNum.
                if (remainder == 0L || isNaturalNum)
                {
                    return $"{bytes / unitSize} {units[i]}";
                }

                // Remainder as a fraction of the unit, rounded to hundredths; 100 means it rounds
                // up to the next whole, 0 means it rounds down. For 1536 bytes,
                // (2000*512+1024)/20480 is 50, so "1.5 KB" is printed. Decimal keeps the products
                // of an EB remainder from overflowing.
                long hundredths = (long)((2000m * remainder + unitSize) / (20m * unitSize));
                if (hundredths == 100)
                {
                    return $"{bytes / unitSize + 1} {units[i]}";
                }

                // A remainder too small to show in two decimals prints as a whole number: for 1029
                // bytes the remainder is 5, (10000+1024)/20480 truncates to 0, and "1 KB" is
                // printed.
                if (hundredths == 0)
                {
                    return $"{bytes / unitSize} {units[i]}";
                }

                // Otherwise the ratio prints with up to two decimals and no trailing zeros: for
                // example, 1280 bytes gives hundredths 25 and "1.25 KB".
                return $"{(double)bytes / (double)unitSize:0.##} {units[i]}";
            }

            unitSize /= 1024;
        }

        // Values below 1024, including zero and negatives, print as a plain byte count.
        return $"{bytes} Bytes";
    }

    /// <summary>
    /// Makes calls to GetAdvancedPCUniqueID run one at a time, so concurrent callers do not race on
    /// the INI file or the cached value.
    /// </summary>
    private static readonly object s_lockForPCUniqueID = new object();

    private static string s_cachedID = string.Empty;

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

            // The key comes from the file's creation time, so a deleted or recreated file leaves
            // the stored value unreadable and forces a fresh disk query.
            DateTime creationTime = File.GetCreationTime(path);
            long value = creationTime.ToFileTime();
            byte[] data = BitConverter.GetBytes(value);
            // The 8-byte FILETIME becomes 16 hex characters, whose UTF-8 bytes form a 16-byte key
            // that PadKey leaves unchanged.
            ReadOnlySpan<byte> key = GeneralLibrary.StringToU8String(CryptographicLibrary.Base16_Encode(data));
            string storedValue = GeneralLibrary.ReadINIString(path, "General", "Value");
            byte[]? decryptedData = null;
            // Decryption failures, such as malformed Base64 or ciphertext that is not a whole
            // number of blocks, are swallowed and treated as no stored value.
            try
            {
                decryptedData = CryptographicLibrary.Base64_Decode_AES_Decrypt(key, storedValue);
            }
            catch
            {
            }

            // Trailing zero bytes left by zero padding are cut off at the UTF-16 terminator before
            // the XML is parsed.
            string xml = GeneralLibrary.UnicodeBytesToString(decryptedData);
            string model = string.Empty;
            string serialNumber = string.Empty;
            if (!string.IsNullOrEmpty(xml))
            {
                model = ExtractXmlValue(xml, "Model");
                serialNumber = ExtractXmlValue(xml, "SerialNumber");
            }

            // If either element is missing or unreadable, both values are discarded and read again
            // from the disk that holds the INI file.
            if (string.IsNullOrEmpty(model) || string.IsNullOrEmpty(serialNumber))
            {
                model = string.Empty;
                serialNumber = string.Empty;
                DiskDriveInfo systemDiskDrive = GetSystemDiskDrive(path);
                // When no disk matches, nothing is stored, and the identifier becomes the MD5 of
                // ":" alone.
                if (systemDiskDrive != null)
                {
                    // The placeholders keep the stored elements non-empty, so a later read does
                    // not treat them as missing and query WMI again.
                    model = (string.IsNullOrEmpty(systemDiskDrive.Model) ? "No Model" : systemDiskDrive.Model.Trim());
                    serialNumber = (string.IsNullOrEmpty(systemDiskDrive.SerialNumber) ? "No SerialNumber" : systemDiskDrive.SerialNumber.Trim());
                    string diskDriveXml = $"<DiskDrive>\r\n\t<Model>{model}</Model>\r\n\t<SerialNumber>{serialNumber}</SerialNumber>\r\n</DiskDrive>";
                    string encryptedValue = CryptographicLibrary.AES_Encrypt_Base64_Encode(key, Encoding.Unicode.GetBytes(diskDriveXml));
                    // The write's result is ignored; if it fails, the identifier is still
                    // returned, and the next process queries the disk again.
                    GeneralLibrary.WriteINIString(path, "General", "Value", encryptedValue);
                }
            }

            string modelAndSerial = model + ":" + serialNumber;
            // MD5 here hashes the UTF-16 bytes of "model:serial", giving a 32-character lowercase
            // hex string.
            s_cachedID = CryptographicLibrary.MD5(modelAndSerial);
            return s_cachedID;
        }
    }

    /// <summary>
    /// Finds the physical disk that holds a file by walking WMI associations from each disk to its
    /// partitions and from each partition to its logical disks. A disk matches when a logical
    /// disk's DeviceID equals the file's drive root.
    /// </summary>
    private static DiskDriveInfo? GetSystemDiskDrive(string filePath)
    {
        try
        {
            // Trimming the backslash turns a root such as C:\ into C:, the form Win32_LogicalDisk
            // uses for its DeviceID.
            string pathRoot = Path.GetPathRoot(filePath)?.TrimEnd('\\');
            if (string.IsNullOrEmpty(pathRoot))
            {
                return null;
            }

            using ManagementObjectSearcher diskDriveSearcher = new ManagementObjectSearcher("SELECT * FROM Win32_DiskDrive");
            using ManagementObjectCollection diskDrives = diskDriveSearcher.Get();
            foreach (ManagementBaseObject diskDriveObject in diskDrives)
            {
                using ManagementObject diskDrive = (ManagementObject)diskDriveObject;
                string diskDeviceId = diskDrive["DeviceID"]?.ToString();
                if (string.IsNullOrEmpty(diskDeviceId))
                {
                    continue;
                }

                string partitionQuery = $"ASSOCIATORS OF {{Win32_DiskDrive.DeviceID='{diskDeviceId}'}} WHERE AssocClass = Win32_DiskDriveToDiskPartition";
                using ManagementObjectSearcher partitionSearcher = new ManagementObjectSearcher(partitionQuery);
                using ManagementObjectCollection partitions = partitionSearcher.Get();
                foreach (ManagementBaseObject partitionObject in partitions)
                {
                    using ManagementObject partition = (ManagementObject)partitionObject;
                    string partitionDeviceId = partition["DeviceID"]?.ToString();
                    if (string.IsNullOrEmpty(partitionDeviceId))
                    {
                        continue;
                    }

                    string logicalDiskQuery = $"ASSOCIATORS OF {{Win32_DiskPartition.DeviceID='{partitionDeviceId}'}} WHERE AssocClass = Win32_LogicalDiskToPartition";
                    using ManagementObjectSearcher logicalDiskSearcher = new ManagementObjectSearcher(logicalDiskQuery);
                    using ManagementObjectCollection logicalDisks = logicalDiskSearcher.Get();
                    foreach (ManagementBaseObject logicalDiskObject in logicalDisks)
                    {
                        using ManagementObject logicalDisk = (ManagementObject)logicalDiskObject;
                        string logicalDiskDeviceId = logicalDisk["DeviceID"]?.ToString();
                        if (logicalDiskDeviceId == pathRoot)
                        {
                            return new DiskDriveInfo
                            {
                                Model = (diskDrive["Model"]?.ToString() ?? string.Empty),
                                SerialNumber = (diskDrive["SerialNumber"]?.ToString() ?? string.Empty)
                            };
                        }
                    }
                }
            }
        }
        catch (Exception)
        {
        }

        // Any WMI failure, like having no match, returns null, and the caller treats that as no
        // disk found.
        return null;
    }

    /// <summary>
    /// Returns the text of the first element with that name anywhere in the document, or an empty
    /// string when the element is absent or the XML does not parse.
    /// </summary>
    private static string ExtractXmlValue(string? xml, string tagName)
    {
        try
        {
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
