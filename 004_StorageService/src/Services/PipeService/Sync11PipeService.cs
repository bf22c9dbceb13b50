/*
 * Connects the sync-folder settings screen to the pipe peer. Outgoing calls turn
 * Sync11ItemViewModel objects into Sync11Model records or small request objects, serialize them
 * with System.Text.Json into the Detail string of a PipeMessageModel, and send that under an
 * action name. Commands use Notify and return nothing. Validation, tree and folder calls use
 * QueryAndGetResult and check the runtime type of the reply's Detail, falling back to a local
 * error result when the reply is missing or has another type. Every method makes its own
 * PipeManager, so calls share no state.
 */
using Microsoft.Win32;
using StorageService.UICore.Comm;
using StorageService.UICore.Models;
using StorageService.UICore.Properties;
using StorageService.UICore.Services.Interface;
using StorageService.UICore.ViewModels.Settings;
using StorageService.UICore.ViewModels.Settings.Sync11;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace Services.PipeService
{
    public class Sync11PipeService : ISync11PipeService
    {
        public const int Timeout = 5000;

        /// <summary>
        /// Maps view-model fields onto wire names (IsChecked to select, IsBlockSync to hasAlert,
        /// IsEnable to valid, BlockSyncCause to errorMsg); RemoveItems and RemoveInvalidItem repeat
        /// this mapping, so a field change must be made in all three.
        /// </summary>
        public void UpdateItem(Sync11ItemViewModel item)
        {
            var content = new Sync11Model()
            {
                select = item.IsChecked,
                hasAlert = item.IsBlockSync,
                computerSyncDir = item.FolderLocal,
                computerSyncPath = item.PathLocal,
                cloudSyncDir = item.FolderRemote,
                cloudSyncPath = item.PathRemote,
                valid = item.IsEnable,
                errorMsg = item.BlockSyncCause
            };
            // Detail holds the item as a JSON string for a single object, not an array.
            var model = new PipeMessageModel()
            {
                Action = "updateSyncItem",
                Detail = JsonSerializer.Serialize(content),
            };
            var pipeManager = new PipeManager();
            pipeManager.Notify(model);
        }

        public void RemoveItems(HashSet<Sync11ItemViewModel> items)
        {
            var pipeManager = new PipeManager();
            var content = new List<Sync11Model>();
            // All items go in one message; an empty set still sends "deleteSyncItems" with Detail
            // "[]".
            foreach (var item in items)
            {
                var syncItem = new Sync11Model()
                {
                    select = item.IsChecked,
                    hasAlert = item.IsBlockSync,
                    computerSyncDir = item.FolderLocal,
                    computerSyncPath = item.PathLocal,
                    cloudSyncDir = item.FolderRemote,
                    cloudSyncPath = item.PathRemote,
                    valid = item.IsEnable,
                    errorMsg = item.BlockSyncCause
                };
                content.Add(syncItem);
            }

            var json = JsonSerializer.Serialize(content);

            var model = new PipeMessageModel()
            {
                Action = "deleteSyncItems",
                Detail = json,
            };
            pipeManager.Notify(model);
        }

        public void RemoveInvalidItem(Sync11ItemViewModel item)
        {
            var pipeManager = new PipeManager();
            // Wraps the single item in a list so Detail is a one-element JSON array, the same
            // shape RemoveItems sends.
            var content = new List<Sync11Model>();
            var syncItem = new Sync11Model()
            {
                select = item.IsChecked,
                hasAlert = item.IsBlockSync,
                computerSyncDir = item.FolderLocal,
                computerSyncPath = item.PathLocal,
                cloudSyncDir = item.FolderRemote,
                cloudSyncPath = item.PathRemote,
                valid = item.IsEnable,
                errorMsg = item.BlockSyncCause
            };
            content.Add(syncItem);

            string detail = JsonSerializer.Serialize(content);

            var model = new PipeMessageModel()
            {
                Action = "deleteInvalidSyncItems",
                Detail = detail,
            };
            pipeManager.Notify(model);
        }


        public List<Sync11ItemViewModel> GetListItems()
        {
            var list = new List<Sync11ItemViewModel>();
            var pipeManager = new PipeManager();
            // The reply is read as a non-generic IList whose elements are expected to be
            // Sync11Model instances; any other element type makes the cast below throw
            // InvalidCastException.
            var result = pipeManager.QueryAndGetResult<IList>("getSyncItems");
            if (result != null)
            {
                for (int i = 0; i < result.Count; i++)
                {
                    var syncItem = (Sync11Model)result[i];
                    // Null entries are skipped, so the returned list can be shorter than the
                    // reply; no reply gives an empty list.
                    if (syncItem != null)
                    {
                        var item = new Sync11ItemViewModel(syncItem.computerSyncDir, syncItem.computerSyncPath, syncItem.cloudSyncDir,
                                                syncItem.cloudSyncPath, syncItem.select, syncItem.valid, syncItem.hasAlert, syncItem.errorMsg);

                        list.Add(item);
                    }
                }
            }

            return list;
        }

        public Sync11ValidatePathRes IsPathValid(string localPath, string remotePath)
        {
            // Fallback that puts the common error text on both paths; it is returned when there is
            // no reply or Detail is not a Sync11ValidatePathRes.
            Sync11ValidatePathRes error = new Sync11ValidatePathRes() { localPathError = Resources.alert_select_fld_commonerror, serverPathError = Resources.alert_select_fld_commonerror };
            var pipeManager = new PipeManager();
            var pathInfo = new Sync11ValidatePath();
            pathInfo.localPath = localPath;
            pathInfo.serverPath = remotePath;
            string json = JsonSerializer.Serialize(pathInfo);

            var model = new PipeMessageModel()
            {
                Action = "validateSyncItemPath",
                Detail = json,
            };
            var result = pipeManager.QueryAndGetResult(model);
            // The pattern both checks the type and binds it, so any other Detail type still falls
            // back to the error result.
            if (result != null && result.Detail is Sync11ValidatePathRes path)
            {
                return path;
            }

            return error;
        }

        public Sync11TreeViewNode GetRootTree()
        {
            var pipeManager = new PipeManager();
            var result = pipeManager.QueryAndGetResult<Sync11TreeViewNode>("getRootNode");

            // A normal node is copied field by field into a new instance; a null or
            // Sync11TreeViewNodeError reply is returned as is, so callers must check for both.
            if (result is not null and not Sync11TreeViewNodeError)
                return new Sync11TreeViewNode
                {
                    hasChildNode = result.hasChildNode,
                    path = result.path,
                    folderNm = result.folderNm,
                    isUnfolded = result.isUnfolded,
                    isSelected = result.isSelected,
                    childNodes = result.childNodes
                };

            return result;
        }

        public List<string> GetChildrenFolderNames(string path)
        {
            List<string> childFolderNames = new List<string>();
            var pipeManager = new PipeManager();
            var model = new PipeMessageModel()
            {
                Action = "getChildFolderNames",
                Detail = path
            };
            var result = pipeManager.QueryAndGetResult(model);
            // Detail must already be a list; each element is cast to string, so a non-string
            // element throws. No reply gives an empty list.
            if (result != null && result.Detail is IList)
            {
                IList? list = (IList?)result.Detail;
                if (list != null)
                {
                    foreach (var item in list)
                    {
                        childFolderNames.Add((string)item);
                    }
                }
            }
            return childFolderNames;
        }

        public string ValidateServerPath(string serverPath)
        {
            var pipeManager = new PipeManager();
            var model = new PipeMessageModel()
            {
                Action = "validateServerPath",
                Detail = serverPath
            };
            var result = pipeManager.QueryAndGetResult(model);
            if (result?.Detail != null)
            {
                // A null reply or Detail gives null; a non-string Detail makes this cast throw.
                return (string)result.Detail;
            }
            return null;
        }

        public void LocateCloudFolder(string path)
        {
            var pipeManager = new PipeManager();
            var model = new PipeMessageModel()
            {
                Action = "locateCloudFolder",
                Detail = path
            };
            pipeManager.Notify(model);
        }

        public Sync11CreateFolderResult CreateFolder(string path)
        {
            string name = "";
            var isEmpty = false;
            // A null or empty path is answered locally with the common error, without any pipe
            // call.
            if (string.IsNullOrEmpty(path))
            {
                name = System.IO.Path.GetFileName(path);
                isEmpty = true;
            }

            Sync11CreateFolderResult result = new Sync11CreateFolderResult() { name = name, errorMsg = Resources.alert_select_fld_commonerror };

            if (isEmpty)
            {
                return result;
            }

            var model = new PipeMessageModel()
            {
                Action = "createFolder",
                Detail = path
            };
            var pipeManager = new PipeManager();
            var serverResult = pipeManager.QueryAndGetResult(model);
            if (serverResult != null && serverResult.Detail is Sync11CreateFolderResult createRes)
            {
                return createRes;
            }
            // The same local fallback is used when the reply is missing or its Detail is not a
            // Sync11CreateFolderResult.
            return result;
        }

        public string RenameFolder(string existingPath, string newPath)
        {
            // Unlike IsPathValid and CreateFolder, the fallback here is the literal resource key,
            // not the localized text from Resources.
            string errorMsg = "alert_select_fld_commonerror";
            var info = new Sync11RenameFolder()
            {
                existingPath = existingPath,
                newPath = newPath
            };
            string json = JsonSerializer.Serialize(info);
            var model = new PipeMessageModel()
            {
                Action = "renameFolder",
                Detail = json
            };
            var pipeManager = new PipeManager();
            var result = pipeManager.QueryAndGetResult(model);
            // Any string Detail is returned as the message; only a missing reply or a non-string
            // Detail yields the key.
            if (result != null && result.Detail is string msg)
            {
                return msg;
            }
            return errorMsg;
        }

        public void AddSyncItem(string localPath, string remotePath)
        {
            // Only the two paths are sent, as {"computerSyncPath":...,"cloudSyncPath":...}, and no
            // reply is awaited.
            var info = new Syncc11AddItem()
            {
                computerSyncPath = localPath,
                cloudSyncPath = remotePath
            };
            string json = JsonSerializer.Serialize(info);
            var model = new PipeMessageModel()
            {
                Action = "addSyncItem",
                Detail = json
            };
            var pipeManager = new PipeManager();
            pipeManager.Notify(model);
        }

        public string ValidateLocalPath(string path)
        {
            // Falls back to the same literal key as RenameFolder when no string reply arrives.
            string errorMsg = "alert_select_fld_commonerror";
            var model = new PipeMessageModel()
            {
                Action = "validateLocalPath",
                Detail = path
            };
            var pipeManager = new PipeManager();
            var result = pipeManager.QueryAndGetResult(model);
            if (result != null && result.Detail is string msg)
            {
                return msg;
            }
            return errorMsg;
        }

        public void ValidateAllItemsSync11()
        {
            var pipeManager = new PipeManager();
            // Detail is an empty string, so the action name alone triggers validation, and this
            // method receives no result.
            var model = new PipeMessageModel()
            {
                Action = "validateAllItems",
                Detail = "",
            };
            pipeManager.Notify(model);
        }
    }
}
