/*
 * Declares navigation to a URL, a local location, and a drive letter, which returns a
 * NavigateStatus asynchronously.
 */
using System.Windows;
using global::Models.Enum;

namespace StorageService.UICore.Services;

public interface INavigateService {
    void NavigateTo(string url);
    bool NavigateToLocalLocation(string location);
    Task<NavigateStatus> NavigateDriveToExplorer(string letter, Window? parent = null);
}
