/*
 * Backs one node of a lazily loaded folder tree used to pick a folder and to create folders
 * through an ISync11PipeService taken from the Ioc container. The root node fetches the top tree
 * on its first expand. Other nodes build their children from stored JSON or, lacking it, from
 * folder names the service returns. Selection state, the search flag and the callbacks are static,
 * so all nodes share them. Creating a folder takes two steps: AddPlaceHolder has the service
 * create a folder with a default name and appends a placeholder node, then AddFolder renames that
 * folder to the typed name, or keeps the default name on cancel.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using StorageService.UICore.Common;
using StorageService.UICore.Models;
using StorageService.UICore.Properties;
using StorageService.UICore.Services.Interface;
using System.Collections.ObjectModel;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace StorageService.UICore.ViewModels.Settings.Sync11
{
    public partial class Sync11TreeFolderViewModel : BaseViewModel
    {
        /// <summary>
        /// The node selected most recently; shared by every instance, and updated when a node is
        /// selected but not when one is deselected.
        /// </summary>
        public static Sync11TreeFolderViewModel SelectedNode { get; set; }
        /// <summary>
        /// The node that received the pending placeholder; AddFolder and CancelCreateFolder work on
        /// its last child.
        /// </summary>
        public static Sync11TreeFolderViewModel ParentNode { get; set; }

        public static ShowError OnError { get; set; }
        public static LoadDone OnLoadDone { get; set; }

        public string StartPath { get; set; } = string.Empty;

        /// <summary>
        /// Set once the recursive search reaches the target path, which stops every level of the
        /// recursion.
        /// </summary>
        private static bool IsFoundPath { get; set; } = false;
        public static bool IsSelectedNode { get; set; } = false;
        public static bool LostFocusPlaceHolder { get; set; } = false;
        /// <summary>
        /// Text typed into the placeholder; IsSelected commits it as the folder name when another
        /// node is picked.
        /// </summary>
        public static string TemporaryName { get; set; } = string.Empty;

        [ObservableProperty]
        private bool isPlaceHolder;

        [ObservableProperty]
        private string folderName = string.Empty;

        [ObservableProperty]
        private string defaultFolderName = Resources.select_fld_new;

        /// <summary>
        /// Full folder path; NavigateToPath compares it with the target, and AddFolder builds
        /// rename paths from it.
        /// </summary>
        private string fullPath { get; set; } = string.Empty;

        public bool IsExpanded
        {
            get => isExpanded;
            set
            {
                if (isExpanded == value) return;

                // Expanding also selects the node. The IsSelected setter can turn itself back to
                // false when a pending placeholder name fails to commit, and the check below then
                // abandons the expand. Placeholders never expand.
                IsSelected = true;
                if (!IsSelected) return;
                if (IsPlaceHolder) return;
                
                SetProperty(ref isExpanded, value);
                // Children are loaded only on the first expand; later expands reuse ChildList. The
                // flag is set first, so a load that fails can clear it again.
                if (value && !isGetChildYet)
                {
                    isGetChildYet = true;
                    // Not awaited. For a non-root node GetSubDir contains no await, so it finishes
                    // before the setter returns. The root awaits a background load and reports
                    // completion through OnLoadDone.
                    GetSubDir();
                }
            }
        }

        private bool isExpanded;

        private bool isSelected;

        public bool IsSelected
        {
            get => isSelected;
            set
            {
                // For a placeholder the handling runs even when the value is unchanged, so
                // reselecting it still reaches the early return below.
                if (isSelected == value && !IsPlaceHolder) return;

                SetProperty(ref isSelected, value);
                if (value)
                {
                    //User added folder without entering name, cancel adding and go back
                    if (SelectedNode != null && SelectedNode.IsPlaceHolder)
                    {
                        var isSameSelectedNode = false;

                        if (this == SelectedNode)
                        {
                            LostFocusPlaceHolder = false;
                            isSameSelectedNode = true;
                        }

                        if (isSameSelectedNode)
                        {
                            LostFocusPlaceHolder = false;
                            return;
                        }

                        // Another node is being selected while a placeholder is pending, so the
                        // typed name is committed before the selection moves.
                        var createdFolder = AddFolder(TemporaryName);
                        //Add Folder Failed
                        if (createdFolder == null)
                        {
                            // Commit failed: this node refuses selection, and the placeholder is
                            // selected again; in the placeholder's own setter it hits the this ==
                            // SelectedNode return.
                            LostFocusPlaceHolder = true;
                            IsSelected = false; //don't add selected effect for this node
                            SelectedNode.IsSelected = true; //go back to old select node
                            return;
                        }
                        else
                        {
                            ResetLostFocusPlaceHolder();
                        }
                    }

                    // Reached for ordinary selection and after a successful commit.
                    SelectedNode = this;
                    IsSelectedNode = value;
                }
            }
        }
        
        /// <summary>
        /// Placeholder node: defautlName is the folder name the service has just created on disk.
        /// FolderName stays empty until AddFolder commits a name.
        /// </summary>
        public Sync11TreeFolderViewModel(string defautlName)
        {
            IsPlaceHolder = true;
            DefaultFolderName = defautlName;
        }

        /// <summary>
        /// The IsSelected setter runs before isHasChild and ChildNodes are assigned; when isChecked
        /// is true it makes this node the shared SelectedNode. isRoot marks the node both as the
        /// tree root and as a group folder.
        /// </summary>
        public Sync11TreeFolderViewModel(string folderName, string fullPath, bool isChecked,
            bool hasChildNode = true, string children = "", bool isRoot = false, bool isAddPlaceHolder = false)
        {
            FolderName = folderName;
            this.fullPath = fullPath;
            IsSelected = isChecked;
            isHasChild = hasChildNode;
            rootTree = isRoot;
            isGroupFolder = isRoot;
            ChildNodes = children;
            if (isAddPlaceHolder)
            {
                IsPlaceHolder = true;
            }
        }

        private async Task GetSubDir()
        {
            try
            {
                if (rootTree)
                {
                    Sync11TreeViewNode treeModel = await Task.Run(() =>
                    {
                        // GetRootTree runs on the thread pool; the property updates below run when
                        // the await resumes.
                        return _pipeService.GetRootTree();
                    });

                    //Error
                    if (treeModel != null && treeModel is Sync11TreeViewNodeError)
                    {
                        var errorModel = treeModel as Sync11TreeViewNodeError;
                        if (!string.IsNullOrEmpty(errorModel?.ErrorMsg))
                        {
                            string localizeMsg = LocalizedString.GetString(errorModel?.ErrorMsg);
                            OnError?.Invoke(localizeMsg);
                        }
                    }
                    //Treenods are ready
                    else if (treeModel != null)
                    {
                        FolderName = treeModel.folderNm;
                        fullPath = treeModel.path;
                        IsSelected = treeModel.isSelected;
                        isHasChild = treeModel.hasChildNode;
                        ChildNodes = treeModel.childNodes.Value.GetRawText();

                        // Passing true marks the root's direct children as group folders, which
                        // IsGroupFolder reports for the selection.
                        InitChild(true);
                        if (!String.IsNullOrEmpty(StartPath))
                        {
                            NavigateToPath(StartPath);
                            StartPath = String.Empty;
                        }
                        else if (ChildList.Count > 0 && String.Equals(ChildList[0].FolderName, Resources.COMMON_TITLE_MYDRIVE))
                        {
                            //auto expand mydrive node for first open
                            ChildList[0].IsExpanded = true;
                            ChildList[0].IsSelected = false;
                            IsSelectedNode = false;
                        }

                    }

                    // Fires after both a successful and an error result; the catch block fires it
                    // for the root as well.
                    OnLoadDone?.Invoke();
                }

                else if (isHasChild)
                {
                    //expand first time
                    if (string.IsNullOrEmpty(ChildNodes))
                    {
                        // Called synchronously; the names become children whose paths are this
                        // path plus a backslash and the name.
                        var childrenName = _pipeService.GetChildrenFolderNames(fullPath);

                        //If no child => update hasChild
                        if (childrenName.Count == 0)
                        {
                            // With isHasChild false, AddChildrenFolderNames returns at its guard
                            // and the node is treated as a leaf from then on.
                            isHasChild = false;
                        }

                        AddChildrenFolderNames(childrenName);
                    }
                    //child already in json
                    else
                    {
                        InitChild();
                    }
                }
            }
            catch (Exception)
            {
                // A failed load is reported and leaves the node unloaded, so the next expand asks
                // again.
                isGetChildYet = false;
                OnError?.Invoke(Resources.alert_select_fld_commonerror);
                if (rootTree) OnLoadDone?.Invoke();
            }
        }

        /// <summary>
        /// Turns the stored JSON array into child nodes. Each child keeps its own raw children
        /// JSON, so deeper levels are built only when that child is first expanded. A null or
        /// missing childNodes gives an empty string, so that child asks the service for names
        /// instead.
        /// </summary>
        public virtual void InitChild(bool isGroup = false)
        {
            //Empty Array is skip
            if (!isHasChild || string.IsNullOrEmpty(ChildNodes))
                return;

            var childs = JsonSerializer.Deserialize<List<Sync11TreeViewNode>>(ChildNodes);
            foreach (var child in childs)
            {
                var children = "";
                if (child.childNodes.HasValue && child.childNodes.Value.ValueKind != JsonValueKind.Null && child.childNodes.Value.ValueKind != JsonValueKind.Undefined)
                    children = child.childNodes.Value.GetRawText();

                var childViewModel = new Sync11TreeFolderViewModel(child.folderNm, child.path, child.isSelected, child.hasChildNode, children);
                childViewModel.isGroupFolder = isGroup;
                ChildList.Add(childViewModel);
            }
        }

        /// <summary>
        /// For example, fullPath "C:\Data" and name "Docs" give "C:\Data\Docs". Each child starts
        /// unselected, with hasChildNode true, so its first expand queries the service.
        /// </summary>
        private void AddChildrenFolderNames(List<string> names)
        {
            if (!isHasChild) return;

            foreach (var name in names)
            {
                var child = new Sync11TreeFolderViewModel(name, fullPath + @"\" + name, false);
                ChildList.Add(child);
            }
        }

        private bool rootTree { get; set; }
        private bool isGroupFolder { get; set; }
        public ObservableCollection<Sync11TreeFolderViewModel> ChildList { get; set; } = new ObservableCollection<Sync11TreeFolderViewModel>();

        /// <summary>
        /// Resolved from the container on every access; GetRequiredService throws if no
        /// implementation is registered.
        /// </summary>
        private ISync11PipeService _pipeService => Ioc.Default.GetRequiredService<ISync11PipeService>();

        #region Navigate Folder

        /// <summary>
        /// Navigate to a path, use this function after add a folder or start select page
        /// </summary>
        public virtual void NavigateToPath(string selectedPath)
        {
            // The flag is static, so it must be reset before each new search or an earlier hit
            // would stop this one at once.
            IsFoundPath = false;
            NavigateToPath(this, selectedPath);
        }

        /// <summary>
        /// Recursive navigate to a path
        /// Main logic is: iterate subtree and make sure if target path is not in current node subtree then minimize current node, if is in subtree, expand current node
        /// </summary>
        /// <param name="curNode">current node</param>
        /// <param name="selectedPath">select path to navigate</param>
        private void NavigateToPath(Sync11TreeFolderViewModel curNode, string selectedPath)
        {
            if (IsFoundPath) return;

            // If node not yet loaded its subnode => expanded it
            if (curNode.isHasChild && curNode.ChildList.Count == 0)
            {
                // For a non-root node the expand loads the children synchronously, so the loop
                // below sees them. Each expand along the way also selects that node.
                curNode.IsExpanded = true;
            }

            foreach (var c in curNode.ChildList)
            {
                // If closestPath is shortest len than child => it in path, expand it
                if (IsParentPath(selectedPath, c.fullPath))
                {
                    c.IsExpanded = true;
                    // Found closest path and select it
                    if (string.Equals(c.fullPath, selectedPath))
                    {
                        IsFoundPath = true;
                        c.IsSelected = true;

                        break;
                    }
                    //find recursively
                    else
                    {
                        // The search depends only on curNode and the static flag, so calling it on
                        // c is the same as calling it on this.
                        c.NavigateToPath(c, selectedPath);
                    }
                }

                if (IsFoundPath)
                {
                    break;
                }
            }
        }

        #endregion Navigate Folder

        #region AddFolder

        /// <summary>
        /// Add a placeholder to list for typing folder name
        /// </summary>
        public virtual void AddPlaceHolder()
        {
            // expand node
            if (SelectedNode != null && IsSelectedNode == true)
            {
                // Expanding first loads the existing children, so the placeholder appended below
                // ends up last, where AddFolder and ChangeLastPlaceHolderToChild look for it.
                if (!SelectedNode.IsExpanded)
                {
                    SelectedNode.IsExpanded = true;
                }

                // The service creates a folder under the selected path and returns its name. An
                // empty name means failure, with errorMsg holding a message key.
                var createResult = _pipeService.CreateFolder(SelectedNode.fullPath);
                Sync11TreeFolderViewModel newChild;
                if (String.IsNullOrEmpty(createResult.name))
                {
                    // Removes a pending placeholder, if SelectedNode is one, before the error is
                    // reported.
                    CancelCreateFolder();
                    string localizeMsg = LocalizedString.GetString(createResult.errorMsg);
                    OnError?.Invoke(localizeMsg);
                    return;
                }
                else
                {
                    newChild = new Sync11TreeFolderViewModel(createResult.name);
                }

                SelectedNode.ChildList.Add(newChild);

                // Selecting the placeholder goes through the this == SelectedNode branch of
                // IsSelected, which returns early and leaves IsSelectedNode unchanged.
                ParentNode = SelectedNode;
                SelectedNode = SelectedNode.ChildList.Last();
                SelectedNode.IsSelected = true;
            }
        }

        /// <summary>
        /// Called when enter button or move focus from placeholder text box
        /// This function will validate folder name before send to service
        /// </summary>
        /// <param name="folderName">new folder</param>
        public virtual Sync11TreeFolderViewModel AddFolder(string folderName)
        {
            // Check to answer if ENTER key is press multiple time, or selected node is PlaceHolder
            if (SelectedNode == null || ParentNode == null || !SelectedNode.IsPlaceHolder)
            {
                return null;
            }

            bool isAddFolderOk = false;

            // The placeholder is the parent's last child, and its DefaultFolderName is the name
            // that really exists on disk.
            DefaultFolderName = ParentNode.ChildList[ParentNode.ChildList.Count - 1].DefaultFolderName;
            //if create same name then doesn't need refresh child
            if (string.Equals(folderName, DefaultFolderName, StringComparison.CurrentCultureIgnoreCase))
            {
                isAddFolderOk = true;
            }
            else if (IsFolderNameValid(folderName, ParentNode.fullPath.Length))
            {
                var currentFolderPath = ParentNode.fullPath + @"\" + @DefaultFolderName;
                var newFolderPath = ParentNode.fullPath + @"\" + @folderName;

                // An empty result means success; anything else is a message key, localized for the
                // error callback.
                var renameResult = _pipeService.RenameFolder(currentFolderPath, newFolderPath);
                if (String.IsNullOrEmpty(renameResult))
                {
                    isAddFolderOk = true;
                }
                else
                {
                    string localizeMsg = LocalizedString.GetString(renameResult);
                    OnError?.Invoke(localizeMsg);
                }
            }

            if (isAddFolderOk)
            {
                return ChangeLastPlaceHolderToChild(folderName);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Converts the placeholder in place rather than replacing it, so the same object stays in
        /// the tree and selected. Path.Join adds a separator only when one is missing.
        /// </summary>
        private Sync11TreeFolderViewModel ChangeLastPlaceHolderToChild(string folderName)
        {
            var parentChildren = ParentNode.ChildList;
            var placeHolder = parentChildren[parentChildren.Count - 1];

            placeHolder.FolderName = folderName;
            placeHolder.fullPath = Path.Join(ParentNode.fullPath, folderName);
            placeHolder.IsPlaceHolder = false;

            return placeHolder;
        }

        /// <summary>
        /// This function only called when cancel button or ESC key pressed
        /// </summary>
        public virtual void OnCancelButtonPress()
        {
            if (SelectedNode != null)
            {
                // The default name matches the folder already created, so AddFolder takes the
                // no-rename branch and the folder is kept under that name.
                AddFolder(SelectedNode.DefaultFolderName);
            }
        }

        public virtual void ResetLostFocusPlaceHolder()
        {
            LostFocusPlaceHolder = false;
            TemporaryName = "";
        }

        public virtual string GetSelectedPath()
        {
            if (SelectedNode == null)
            {
                // A single space, not an empty string, when nothing is selected.
                return " ";
            }

            return SelectedNode.fullPath;
        }

        public virtual string GetSelectedFolderName()
        {
            if (SelectedNode == null)
            {
                return " ";
            }

            return SelectedNode.FolderName;
        }

        public virtual bool IsGroupFolder()
        {
            if (SelectedNode == null)
            {
                // Reports true when nothing is selected.
                return true;
            }

            return SelectedNode.isGroupFolder;
        }

        private bool isGetChildYet = false;
        /// <summary>
        /// Starts from the constructor or root data; becomes false when the service returns no
        /// child names.
        /// </summary>
        private bool isHasChild;
        //use to store list json child if this node is not expanded yet


        private string ChildNodes { get; set; }
        #endregion AddFolder

        #region Common

        /// <summary>
        /// True when path equals targetPath or lies below it. For example, ("C:\Data\Docs",
        /// "C:\Data") checks the prefix "C:\Data\" and succeeds, while ("C:\DataX", "C:\Data")
        /// fails. A root such as "C:\" already ends in a backslash and is not extended. An empty
        /// targetPath matches any path.
        /// </summary>
        public static bool IsParentPath(string path, string targetPath)
        {
            //left = C:\Users\user\Desktop
            //right = C:/Users/user/Desktop
            if (path == targetPath) return true;
            //not match at root folder
            if (!string.IsNullOrEmpty(targetPath) && targetPath[targetPath.Length - 1] != '\\')
            {
                targetPath = targetPath + @"\";
            }

            //not match by character
            //left = C:\Users\user\Desktop
            //right = C:\Users\user\Deskto
            return path.StartsWith(targetPath);
        }

        /// <summary>
        /// Validate new folder
        /// 1. Len must under WINS limited
        /// 2. If is UNIX platform, it must not containt \ : * ? " < > | characters
        /// 3. If is WINS, additional checking period (.) at last character
        /// https://stackoverflow.com/a/53956701/8945760
        /// </summary>
        /// <param name="folderName">new folder</param>
        /// <param name="parrentPathLength"></param>
        /// <returns></returns>
        private bool IsFolderNameValid(string folderName, int parrentPathLength)
        {
            // Rejects < > : " / \ | ? *. The checks run in order, so an empty name passes this
            // test and is caught next, which keeps the last-character check from indexing an empty
            // string.
            var invalidCharacters = new Regex(@"[<>:""\/\\\|?*]");

            if (invalidCharacters.IsMatch(folderName))
            {
                OnError?.Invoke(Resources.alert_select_fld_invalid_character);
                return false;
            }
            else if (string.IsNullOrEmpty(folderName))
            {
                OnError?.Invoke(Resources.alert_fld_name_empty);
                return false;
            }
            //Max filename length in window is 256
            else if (folderName.Length > 255)
            {
                OnError?.Invoke(Resources.alert_fld_name_characters);
                return false;
            }
            //Max path is 400
            else if (folderName.Length + parrentPathLength + 1 > 400)
            {
                OnError?.Invoke(Resources.alert_fld_file_path);
                return false;
            }
            else if (folderName[folderName.Length - 1] == '.')
            {
                OnError?.Invoke(Resources.alert_select_fld_invalid_period);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Removes the placeholder, which is the parent's last child, and moves the selection back
        /// to the parent. ParentNode is cleared, so a later AddFolder returns null until
        /// AddPlaceHolder runs again.
        /// </summary>
        private void CancelCreateFolder()
        {
            if (ParentNode != null && SelectedNode != null && SelectedNode.IsPlaceHolder)
            {
                ParentNode.ChildList.RemoveAt(ParentNode.ChildList.Count - 1);
                SelectedNode = ParentNode;

                ParentNode = null;

                SelectedNode.IsSelected = true;
            }
        }
        #endregion Common
    }
}
