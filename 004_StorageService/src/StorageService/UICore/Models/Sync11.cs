using System.Text.Json;

namespace StorageService.UICore.Models;

/// <summary>
/// Sync1.1 Add new sync item
/// </summary>
public class Sync11Model
{
    /// <summary>
    /// 追加ボタンを押されたソース
    /// </summary>
    public bool select
    {
        // True marks which side, computer or cloud, raised the add action; the other fields
        // describe the pair being added.
        set; get;
    }

    /// <summary>
    /// 追加のアラートがあるかどうか
    /// </summary>
    public bool hasAlert { set; get; }

    /// <summary>
    /// オンプレのアラート
    /// </summary>
    public string computerSyncDir { set; get; }

    /// <summary>
    /// オンプレのファイルパス
    /// </summary>
    public string computerSyncPath { set; get; }

    /// <summary>
    /// サーバのアラート
    /// </summary>
    public string cloudSyncDir { set; get; }

    /// <summary>
    /// サーバのパス
    /// </summary>
    public string cloudSyncPath { set; get; }

    /// <summary>
    /// Sync11表示判定
    /// </summary>
    public bool valid { set; get; }

    /// <summary>
    /// エラーメッセージ
    /// </summary>
    public string errorMsg { set; get; }

}

/// <summary>
/// Sync1.1 New Sync Item
/// </summary>
public class Sync11ValidatePath
{
    /// <summary>
    /// Computer Sync Path
    /// </summary>
    public string localPath { set; get; }

    /// <summary>
    /// Cloud Sync Path
    /// </summary>
    public string serverPath { set; get; }


}

/// <summary>
/// Sync1.1 New Sync Item
/// </summary>
public class Sync11ValidatePathRes
{
    /// <summary>
    /// Computer Sync Path
    /// </summary>
    public string localPathError { set; get; } = "ok";

    /// <summary>
    /// Cloud Sync Path
    /// </summary>
    public string serverPathError { set; get; } = "ok";

}

/// <summary>
/// One folder in the sync picker tree. Child nodes stay as raw JSON until a node is unfolded and
/// its children are read.
/// </summary>
public class Sync11TreeViewNode
{
    /// <summary>
    ///  Has child node
    /// </summary>
    public bool hasChildNode { get; set; }

    /// <summary>
    /// Node's Path
    /// </summary>
    public string path { get; set; }

    /// <summary>
    /// Node's name
    /// </summary>
    public string folderNm { get; set; }

    /// <summary>
    /// Node's expand and collation status
    /// </summary>
    public bool isUnfolded { get; set; }

    /// <summary>
    /// Node's selection status
    /// </summary>
    public bool isSelected { get; set; }

    /// <summary>
    /// Node's Root Node Status
    /// </summary>
    public bool isRoot { get; set; }

    /// <summary>
    /// Node's childNodes
    /// </summary>
    public JsonElement? childNodes { get; set; }
}

/// <summary>
/// A tree node that also carries the error found while listing it. ErrorMsg stays null when there
/// is no failure.
/// </summary>
public class Sync11TreeViewNodeError : Sync11TreeViewNode
{
    /// <summary>
    /// Node's ErorMessage
    /// </summary>
    public string? ErrorMsg { get; set; } = null;
}

/// <summary>
/// On success name holds the created folder and errorMsg stays null; on failure errorMsg holds the
/// reason instead.
/// </summary>
public class Sync11CreateFolderResult
{
    public string? name { get; set; } = null;

    public string? errorMsg { get; set; } = null;
}

/// <summary>
/// Both paths must be set before sending, since they start as null-forgiven placeholders.
/// </summary>
public class Sync11RenameFolder
{
    public string existingPath { get; set; } = null!;
    public string newPath { get; set; } = null!;
}

/// <summary>
/// Both paths are required and start null-forgiven, so a half-filled item breaks serializing.
/// </summary>
public class Syncc11AddItem
{
    public string computerSyncPath { get; set; } = null!;

    public string cloudSyncPath { get; set; } = null!;
}

/// <summary>
/// No fields; the message type alone asks for the sync list to reload.
/// </summary>
public class Sync11RefreshList { 

}
