/*
 * Declares synchronous Sync11 operations over pairs of local and remote paths and over a remote
 * folder tree. Validation calls return either a Sync11ValidatePathRes or a string, and
 * CreateFolder returns a Sync11CreateFolderResult. RemoveItems takes a HashSet, so each item
 * appears at most once per call.
 */
using StorageService.UICore.Models;
using StorageService.UICore.ViewModels.Settings.Sync11;

namespace StorageService.UICore.Services.Interface;

public interface ISync11PipeService {
    void UpdateItem(Sync11ItemViewModel item);
    void RemoveItems(HashSet<Sync11ItemViewModel> items);
    void RemoveInvalidItem(Sync11ItemViewModel item);
    List<Sync11ItemViewModel> GetListItems();
    Sync11ValidatePathRes IsPathValid(string localPath, string remotePath);
    Sync11TreeViewNode GetRootTree();
    List<string> GetChildrenFolderNames(string path);
    string ValidateServerPath(string serverPath);
    void LocateCloudFolder(string path);
    Sync11CreateFolderResult CreateFolder(string path);
    string RenameFolder(string existingPath, string newPath);
    void AddSyncItem(string localPath, string remotePath);
    string ValidateLocalPath(string path);
    void ValidateAllItemsSync11();
}
