using Microsoft.Win32;

namespace NReporter.NET.Models;

/// <summary>
/// Application configuration resolved from application name
/// </summary>
public class AppConfig
{
    /// <summary>
    /// Application type identifier
    /// </summary>
    public AppType Type { get; set; }

    /// <summary>
    /// Display name for application (e.g., "DalsaNix")
    /// </summary>
    public string ApplicationName { get; set; } = string.Empty;

    /// <summary>
    /// Brand name (e.g., "NCS", "RENLAREN WORKS")
    /// </summary>
    public string BrandName { get; set; } = string.Empty;

    /// <summary>
    /// Temporary directory prefix.
    /// Examples:
    /// - NCS: "DalsaNix_"
    /// - NW: "DalsaNixNW_"
    /// - LW: "DalsaNixLW_"
    /// - MYBOX: "MYBOX_"
    /// </summary>
    public string TempDirPrefix { get; set; } = string.Empty;

    /// <summary>
    /// Log package filename prefix.
    /// Examples:
    /// - NCS: "DalsaNix"
    /// - NW: "RenlarenDalsaNix"
    /// - LW: "LineDalsaNix"
    /// - MYBOX: "MYBOX"
    /// </summary>
    public string LogPackagePrefix { get; set; } = string.Empty;

    /// <summary>
    /// Registry path for version lookup (HKEY_LOCAL_MACHINE\{RegistryPath}\version)
    /// </summary>
    public string RegistryPath { get; set; } = string.Empty;

    /// <summary>
    /// Nelo Text Service token (null for DalsaNix_KOR which uses Loki)
    /// </summary>
    public string? NeloTxtToken { get; set; }

    /// <summary>
    /// Nelo base URL for regional selection.
    /// Examples:
    /// - "http://kr-col-ext.nelo.example/_store" (KR)
    /// - "http://jp-col-ext.nelo.example/_store" (JP)
    /// </summary>
    public string? NeloBaseUrl { get; set; }

    /// <summary>
    /// App version read from registry, or "0.0.0" if check failed
    /// </summary>
    public string AppVersion { get; set; } = "0.0.0";

    /// <summary>
    /// Checks if the configuration is valid (known app type with required values)
    /// </summary>
    public bool IsValid => Type != AppType.Unknown && !string.IsNullOrEmpty(ApplicationName);

    /// <summary>
    /// Reads version from registry location specified in RegistryPath.
    /// Value is REG_SZ named "version" at HKEY_LOCAL_MACHINE\{RegistryPath}
    /// Falls back to "0.0.0" if key/value not found or access denied.
    /// </summary>
    public void LoadVersionFromRegistry()
    {
        // Without a path, AppVersion keeps its default of "0.0.0".
        if (string.IsNullOrEmpty(RegistryPath))
        {
            return;
        }

        try
        {
            // Uses the process's default registry view, so a 32-bit process may read the
            // redirected key.
            using var key = Registry.LocalMachine.OpenSubKey(RegistryPath);
            // A non-string value, or one that is empty or whitespace, is ignored and the default
            // kept.
            if (key?.GetValue("version") is string version && !string.IsNullOrWhiteSpace(version))
            {
                AppVersion = version;
            }
        }
        catch
        {
            // Fall back to default version (0.0.0) on any registry access error
        }
    }

    /// <summary>
    /// Creates AppConfig from application name string. Application name is case-insensitive.
    /// </summary>
    public static AppConfig Create(string appName)
    {
        // Lowercased, so "MyBox" and "MYBOX" both match; a null appName throws here.
        return appName.ToLowerInvariant() switch
        {
            "dalsanix_ncs" => new AppConfig
            {
                Type = AppType.DalsaNix_NCS,
                ApplicationName = "DalsaNix",
                BrandName = "NCS",
                TempDirPrefix = "DalsaNix_",
                LogPackagePrefix = "DalsaNix",
                RegistryPath = @"SOFTWARE\RENLAREN Cloud\DalsaNix",
                NeloTxtToken = "<NELO_TOKEN_NCS>",
                NeloBaseUrl = "http://kr-col-ext.nelo.example/_store"
            },

            "dalsanix_nw" => new AppConfig
            {
                Type = AppType.DalsaNix_NW,
                ApplicationName = "RENLAREN DalsaNix",
                BrandName = "RENLAREN WORKS",
                TempDirPrefix = "DalsaNixNW_",
                LogPackagePrefix = "RenlarenDalsaNix",
                RegistryPath = @"SOFTWARE\RENLAREN Cloud\RENLAREN DalsaNix",
                NeloTxtToken = "<NELO_TOKEN_NW>",
                NeloBaseUrl = "http://kr-col-ext.nelo.example/_store"
            },

            "dalsanix_lw" => new AppConfig
            {
                Type = AppType.DalsaNix_LW,
                ApplicationName = "LINE DalsaNix",
                BrandName = "LINE WORKS",
                TempDirPrefix = "DalsaNixLW_",
                LogPackagePrefix = "LineDalsaNix",
                RegistryPath = @"SOFTWARE\RENLAREN Cloud\LINE DalsaNix",
                NeloTxtToken = "<NELO_TOKEN_LW>",
                NeloBaseUrl = "http://jp-col-ext.nelo.example/_store"
            },

            "dalsanix_kor" => new AppConfig
            {
                Type = AppType.DalsaNix_KOR,
                ApplicationName = "DalsaNix(KOR)",
                BrandName = "RENLAREN WORKS KOR",
                TempDirPrefix = "DalsaNixKOR_",
                LogPackagePrefix = "RenlarenWorksKorDrive",
                RegistryPath = @"SOFTWARE\RENLAREN Cloud\DalsaNix(KOR)"
            },

            "mybox" => new AppConfig
            {
                Type = AppType.MYBOX,
                ApplicationName = "MYBOX",
                BrandName = "MYBOX",
                TempDirPrefix = "MYBOX_",
                LogPackagePrefix = "MYBOX",
                RegistryPath = @"SOFTWARE\RENLAREN Cloud\MYBOX",
                NeloTxtToken = "<NELO_TOKEN_MYBOX>"
            },

            _ => new AppConfig { Type = AppType.Unknown }
        };
    }
}
