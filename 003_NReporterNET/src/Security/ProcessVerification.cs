using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;

namespace NReporter.NET.Security;

public static class ProcessVerification
{
    /// <summary>
    /// Compared exactly and case-sensitively against the certificate's O= value.
    /// </summary>
    private static readonly string[] s_whiteList =
    [
        "RENLAREN Corp.",
        "RENLAREN Cloud Corp.",
        "Fabrikam Systems Corp."
    ];

    // WinTrust constants (not defined as static readonly in SDK, must be defined here)
    private const int WTD_UI_NONE = 2;
    private const int WTD_REVOKE_NONE = 0;
    private const int WTD_CHOICE_FILE = 1;
    private const int WTD_STATEACTION_VERIFY = 1;
    private const int WTD_STATEACTION_CLOSE = 2;
    private const int WTD_SAFER_FLAG = 256;

    // Guid for WinVerifyTrust generic verify v2 action (not a Guid constant, must be defined as static readonly)
    private static readonly Guid s_wintrustActionGenericVerifyV2 = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");

    /// <summary>
    /// Verifies that the parent process is a genuine Works Desktop executable
    /// </summary>
    /// <returns>True if parent process signature is valid and signer is in whitelist</returns>
    public static bool VerifyParentProcess()
    {
        var parentPath = GetParentProcessPath();
        // An unknown or unreadable parent counts as a failure.
        if (string.IsNullOrEmpty(parentPath))
        {
            return false;
        }

        // The signature must pass WinVerifyTrust before the signer name is even read.
        if (!IsSignatureValid(parentPath))
        {
            return false;
        }

        var signerName = GetSignerName(parentPath);
        if (string.IsNullOrEmpty(signerName))
        {
            return false;
        }

        return s_whiteList.Contains(signerName);
    }

    /// <summary>
    /// Gets the file path of the parent process
    /// </summary>
    private static string? GetParentProcessPath()
    {
        try
        {
            var currentProcessId = Process.GetCurrentProcess().Id;
            var parentProcessId = GetParentProcessId(currentProcessId);

            // Zero marks a failed lookup in GetParentProcessId.
            if (parentProcessId == 0)
            {
                return null;
            }

            var parentProcess = Process.GetProcessById(parentProcessId);
            // Reading MainModule can throw on access-denied or bitness mismatch, which the catch
            // turns into null.
            return parentProcess.MainModule?.FileName;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Gets the parent process ID using NtQueryInformationProcess
    /// </summary>
    private static int GetParentProcessId(int processId)
    {
        try
        {
            var process = Process.GetProcessById(processId);
            var handle = process.Handle;

            PROCESS_BASIC_INFORMATION pbi = default;
            int returnLength;

            // ProcessBasicInformation = 0
            var status = NtQueryInformationProcess(
                handle,
                0,
                ref pbi,
                Marshal.SizeOf(pbi),
                out returnLength);

            // Any non-zero NTSTATUS is treated as failure.
            if (status != 0)
            {
                return 0;
            }

            // The reported parent ID can point at a process that has exited or a reused ID; then
            // the lookup in GetParentProcessPath fails or finds another process.
            return pbi.InheritedFromUniqueProcessId.ToInt32();
        }
        catch
        {
            return 0;
        }
    }

    /// <summary>
    /// Verifies the Authenticode signature of a file using WinVerifyTrust
    /// </summary>
    private static bool IsSignatureValid(string filePath)
    {
        // pcwszFilePath is marshaled as a native string by StructureToPtr.
        var fileInfo = new WINTRUST_FILE_INFO
        {
            cbStruct = Marshal.SizeOf<WINTRUST_FILE_INFO>(),
            pcwszFilePath = filePath
        };

        var fileInfoPtr = Marshal.AllocHGlobal(Marshal.SizeOf<WINTRUST_FILE_INFO>());
        Marshal.StructureToPtr(fileInfo, fileInfoPtr, false);

        var winTrustData = new WINTRUST_DATA
        {
            cbStruct = Marshal.SizeOf<WINTRUST_DATA>(),
            dwUIChoice = WTD_UI_NONE,
            fdwRevocationChecks = WTD_REVOKE_NONE,
            dwUnionChoice = WTD_CHOICE_FILE,
            pFile = fileInfoPtr,
            dwStateAction = WTD_STATEACTION_VERIFY,
            dwProvFlags = WTD_SAFER_FLAG
        };

        var actionGuid = s_wintrustActionGenericVerifyV2;

        // Zero means trusted; every other value counts as invalid.
        int result = WinVerifyTrust(IntPtr.Zero, ref actionGuid, ref winTrustData);

        // Close state handle
        winTrustData.dwStateAction = WTD_STATEACTION_CLOSE;
        // The CLOSE call releases state allocated by the VERIFY call and must follow it, whatever
        // the result.
        WinVerifyTrust(IntPtr.Zero, ref actionGuid, ref winTrustData);

        // Must run after both WinVerifyTrust calls, because the trust data points into this block;
        // DestroyStructure frees the native path string that StructureToPtr allocated.
        Marshal.DestroyStructure<WINTRUST_FILE_INFO>(fileInfoPtr);
        Marshal.FreeHGlobal(fileInfoPtr);

        return result == 0;
    }

    /// <summary>
    /// Extracts the signer organization name from a file's certificate
    /// </summary>
    private static string? GetSignerName(string filePath)
    {
        try
        {
            var cert = X509Certificate.CreateFromSignedFile(filePath);
            var subject = cert.Subject;

            // Takes the first O attribute (OID 2.5.4.10) of the parsed subject, so an "O=" inside
            // another attribute's value is not taken for it.
            var organization = new X500DistinguishedName(subject).EnumerateRelativeDistinguishedNames()
                .FirstOrDefault(rdn => rdn.GetSingleElementType().Value == "2.5.4.10");
            return organization?.GetSingleElementValue()?.Trim();
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Field order and pointer sizes must match the native layout, or the parent ID is read from
    /// the wrong offset.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct PROCESS_BASIC_INFORMATION
    {
        public IntPtr Reserved1;
        public IntPtr PebBaseAddress;
        public IntPtr Reserved2_0;
        public IntPtr Reserved2_1;
        public IntPtr UniqueProcessId;
        public IntPtr InheritedFromUniqueProcessId;
    }

    [DllImport("ntdll.dll")]
    private static extern int NtQueryInformationProcess(
        IntPtr processHandle,
        int processInformationClass,
        ref PROCESS_BASIC_INFORMATION processInformation,
        int processInformationLength,
        out int returnLength);

    /// <summary>
    /// Unicode charset is required because WinVerifyTrust expects a wide-character path.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct WINTRUST_FILE_INFO
    {
        public int cbStruct;
        public string pcwszFilePath;
        public IntPtr hFile;
        public IntPtr pgKnownSubject;
    }

    /// <summary>
    /// Sequential layout must match the native WINTRUST_DATA, since cbStruct tells the API which
    /// fields exist.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct WINTRUST_DATA
    {
        public int cbStruct;
        public IntPtr pPolicyCallbackData;
        public IntPtr pSIPClientData;
        public int dwUIChoice;
        public int fdwRevocationChecks;
        public int dwUnionChoice;
        public IntPtr pFile;
        public int dwStateAction;
        public IntPtr hWVTStateData;
        public IntPtr pwszURLReference;
        public int dwProvFlags;
        public int dwUIContext;
        public IntPtr pSignatureSettings;
    }

    [DllImport("wintrust.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern int WinVerifyTrust(
        IntPtr hwnd,
        ref Guid pgActionID,
        ref WINTRUST_DATA pWVTData);
}
