/*
 * Resolves display text from the resource file. It prefers an "LW_"-prefixed key, then the bare
 * key, and finally returns the key text itself.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Messaging.Messages;
using CalriRen.NLogger;
using StorageService.UICore.Models;
using StorageService.UICore.Models.Enum;
using StorageService.UICore.Properties;
using StorageService.UICore.ViewModels.Dialogs;
using System.Collections.Generic;

namespace StorageService.UICore.Common;

public static class LocalizedString
{
    public static string GetString(string stringKey)
    {
        // Lookup order: for "IDS_APP_NAME" the resources are tried as "LW_IDS_APP_NAME", then
        // "IDS_APP_NAME". The first non-null hit ends the search.
        List<string> keys = [];
        keys.Add( "LW_" + stringKey);
        keys.Add(stringKey);

        string? result = null;
        foreach (var key in keys)
        {
            result = Resources.ResourceManager.GetString(key);
            if (result != null)
            {
                break;
            }
        }
        // A missing or empty entry is logged as a warning and replaced by the key, so callers
        // always get a string back.
        if (string.IsNullOrEmpty(result))
        {
            Ioc.Default.GetRequiredService<ILoggerService>().Warning("Localized string key not found: " + stringKey, false);
            result = stringKey; // Fallback to the key itself if localization is not found
        };

        return result;
    }
    public static string GetAppTitle() => GetString("IDS_APP_NAME");
}
