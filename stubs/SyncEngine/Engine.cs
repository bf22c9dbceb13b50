// Stand-in for the sync engine, the host program the app's UI talks to (not in this repository).
// It answers the UI's messages (shared/protocol.md) from what it keeps in memory, runs the 1:1
// folder checks and the remote folder tree on a local folder that stands in for the cloud drive,
// and pushes to the UI's pipe what the engine would. It syncs nothing, so no file ever fails,
// conflicts or is signed in elsewhere: those lists stay empty.
using System.Diagnostics;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Channels;
using CalriRen.NLogger;
using CalriRen.NPipe;

namespace SyncEngine;

public class Engine(string cloudFolder, string uiPipeName, ILoggerService logger) : INPipeMessageHandler
{
    public const string PipeName = "NorthwindFilesMain";
    public const string UiPipeName = "NORTHWIND_FILES_UI";
    private const string NotFound = "alert_folder_not_found";

    private readonly Channel<string> _pushes = Channel.CreateUnbounded<string>();
    private readonly Lock _lock = new();
    private bool _paused;
    private bool _trace;
    private readonly JsonObject _basic = new() { ["IsAutoLogin"] = false, ["IsAutoStartUp"] = false, ["IsAutoLogout"] = false, ["IsUserVirtualDrive"] = false, ["ShowAutoLogin"] = true, ["DriveName"] = "", ["DriveLetter"] = "" };
    private readonly JsonObject _fileNoti = new() { ["FileUpdateNoti"] = true, ["LockUnlockNoti"] = true, ["InviteMemberNoti"] = true };
    private readonly JsonObject _proxy = new() { ["UseSystemProxy"] = false, ["UseManualProxy"] = false, ["NotUseProxy"] = true, ["ProxyType"] = "HTTP/HTTPS", ["ServerIp"] = "", ["ServerPort"] = "", ["UserId"] = "", ["Password"] = "", ["SystemProxyUserId"] = "", ["SystemProxyPassword"] = "" };
    private readonly List<JsonObject> _pairs = [], _fails = [], _conflicts = [], _logins = [];

    /// <summary>
    /// Pushes the signed-in state and the sync status, then sends every push in order, waiting
    /// for the UI's pipe and connecting again when the UI drops the connection.
    /// </summary>
    public void Start()
    {
        lock (_lock)
        {
            SignIn(true);
            Push("updateSyncStatus", Status());
        }
        _ = Task.Run(async () =>
        {
            NPipeClient? ui = null;
            await foreach (var message in _pushes.Reader.ReadAllAsync())
            {
                while (true)
                {
                    if (ui == null)
                    {
                        ui = new NPipeClient(uiPipeName, PipeName);
                        ui.SetLogger(logger);
                        await ui.ConnectAsync();
                    }
                    try
                    {
                        await ui.NotifyAsync(Encoding.UTF8.GetBytes(message));
                        break;
                    }
                    catch (IOException)
                    {
                        ui = null;
                    }
                }
                logger.Information("-> " + message);
            }
        });
    }

    /// <summary>
    /// Returns the reply frame's body for the UI's queries, and null (no reply) for notifications.
    /// </summary>
    public byte[] ProcMessage(string message)
    {
        logger.Information("<- " + message);
        var json = JsonNode.Parse(message)!;
        lock (_lock)
        {
            var reply = Handle((string)json["action"]!, json["detail"]);
            return reply == null ? null! : Encoding.UTF8.GetBytes(reply);
        }
    }

    private string? Handle(string action, JsonNode? detail)
    {
        switch (action)
        {
            case "canAccessService":
                return Reply(action, new JsonObject { ["CanAccessService"] = true, ["Description"] = "" });
            case "getDeviceId":
                return Reply(action, new JsonObject { ["DeviceId"] = Environment.MachineName });
            case "isExplorerActive":
                return Reply(action, Sendlog());
            case "getInfoSetting" or "getUpgradeStatus":
                var drive = new DriveInfo(Path.GetFullPath(cloudFolder));
                return Reply(action, new JsonObject { ["FreeBytes"] = drive.AvailableFreeSpace, ["TotalBytes"] = drive.TotalSize, ["UsedBytes"] = drive.TotalSize - drive.AvailableFreeSpace, ["UpgradeStatus"] = false, ["DeviceId"] = Environment.MachineName, ["UsePrivateDrive"] = true });
            case "getFileNotiSetting":
                return Reply(action, _fileNoti.DeepClone());
            case "setFileNotiSetting":
                Copy(detail, _fileNoti);
                break;
            case "getProxySetting":
                return Reply("getProxySettingResponse", _proxy.DeepClone());
            case "getProxyUsageInfo":
                var usingProxy = !(bool)_proxy["NotUseProxy"]!;
                return Reply(action, new JsonObject { ["Type"] = _proxy["ProxyType"]!.DeepClone(), ["Server"] = _proxy["ServerIp"]!.DeepClone(), ["Port"] = _proxy["ServerPort"]!.DeepClone(), ["Username"] = _proxy["UserId"]!.DeepClone(), ["Password"] = _proxy["Password"]!.DeepClone(), ["UsingProxy"] = usingProxy, ["IsProxyValid"] = usingProxy });
            case "getSystemProxyInfo":
                return Reply(action, new JsonObject { ["SystemProxyUserId"] = _proxy["SystemProxyUserId"]!.DeepClone(), ["SystemProxyPassword"] = _proxy["SystemProxyPassword"]!.DeepClone(), ["IsProxyBlank"] = HttpClient.DefaultProxy.GetProxy(new Uri("http://cloud.invalid/")) == null });
            case "connectSystemProxy":
                UseProxy("UseSystemProxy");
                if (detail != null)
                {
                    _proxy["SystemProxyUserId"] = detail["username"]!.DeepClone();
                    _proxy["SystemProxyPassword"] = detail["password"]!.DeepClone();
                }
                return new JsonObject { ["result"] = "success", ["useInputAuthInfo"] = detail != null }.ToJsonString();
            case "connectManualProxy":
                UseProxy("UseManualProxy");
                foreach (var key in new[] { "proxyType", "serverIp", "serverPort", "userId", "password" })
                {
                    _proxy[char.ToUpperInvariant(key[0]) + key[1..]] = detail![key]!.DeepClone();
                }
                return "success";
            case "disconnectProxy":
                UseProxy("NotUseProxy");
                break;
            case "getIsUseDrive":
                return Reply(action, _basic["IsUserVirtualDrive"]!.DeepClone());
            case "setUseVirtualDrive":
                _basic["IsUserVirtualDrive"] = (bool?)detail ?? false;
                return Reply(action, true);
            case "updateVirtualDrive":
                Copy(detail, _basic);
                break;
            case "setAutoLogin" or "setAutoStartUp" or "setAutoLogout":
                _basic["Is" + action[3..]] = (bool?)detail ?? false;
                Push("setSettings", new JsonObject { ["Value"] = _basic["Is" + action[3..]]!.DeepClone(), ["SettingType"] = char.ToLowerInvariant(action[3]) + action[4..] });
                break;
            case "initBaseConfig":
                Push(action, _basic.DeepClone());
                break;
            case "getLogInList":
                Push(action, new JsonArray([.. _logins.Select(l => l.DeepClone())]));
                break;
            case "kickOutOther":
                _logins.RemoveAll(l => (string?)l["ClientKey"] == (string?)detail);
                break;
            case "getSyncItems":
                return Reply(action, new JsonArray([.. _pairs.Select(p => p.DeepClone())]).ToJsonString());
            case "addSyncItem":
                var added = JsonNode.Parse((string)detail!)!;
                string local = (string)added["computerSyncPath"]!, cloud = (string)added["cloudSyncPath"]!;
                _pairs.Add(new JsonObject { ["select"] = false, ["hasAlert"] = false, ["computerSyncDir"] = Name(local), ["computerSyncPath"] = local, ["cloudSyncDir"] = Name(cloud), ["cloudSyncPath"] = cloud, ["valid"] = true, ["errorMsg"] = "" });
                Push("refreshSync11Setting");
                break;
            case "updateSyncItem":
                var updated = JsonNode.Parse((string)detail!)!.AsObject();
                _pairs[_pairs.FindIndex(p => Same(p, updated))] = updated;
                Push("refreshSync11Setting");
                break;
            case "deleteSyncItems" or "deleteInvalidSyncItems":
                var deleted = JsonNode.Parse((string)detail!)!.AsArray();
                _pairs.RemoveAll(p => deleted.Any(d => Same(p, d!)));
                Push("refreshSync11Setting");
                break;
            case "validateAllItems":
                // A pair whose folder is gone is stopped and reported once.
                foreach (var pair in _pairs.Where(p => (bool)p["valid"]! && !(Directory.Exists((string)p["computerSyncPath"]!) && Directory.Exists(Cloud((string)p["cloudSyncPath"]!)))))
                {
                    (pair["valid"], pair["hasAlert"], pair["errorMsg"]) = (false, true, NotFound);
                    Push("notifySync11Error", new JsonObject { ["errorMsg"] = NotFound, ["computerSyncPath"] = pair["computerSyncPath"]!.DeepClone(), ["cloudSyncPath"] = pair["cloudSyncPath"]!.DeepClone() });
                }
                break;
            case "validateLocalPath":
                return Reply(action, Check((string)detail!));
            case "validateServerPath":
                return Reply(action, Check(Cloud((string)detail!)));
            case "validateSyncItemPath":
                var paths = JsonNode.Parse((string)detail!)!;
                return Reply(action, new JsonObject { ["localPathError"] = Check((string)paths["localPath"]!), ["serverPathError"] = Check(Cloud((string)paths["serverPath"]!)) }.ToJsonString());
            case "getRootNode":
                return Reply(action, Node("", true).ToJsonString());
            case "getChildFolderNames":
                var folder = Cloud((string)detail!);
                var names = Directory.Exists(folder) ? Directory.GetDirectories(folder).Select(d => (JsonNode)Path.GetFileName(d)) : [];
                return Reply(action, new JsonArray([.. names]).ToJsonString());
            case "createFolder":
                var parent = Cloud((string)detail!);
                var name = "New folder";
                for (var n = 2; Directory.Exists(Path.Combine(parent, name)); n++)
                {
                    name = $"New folder ({n})";
                }
                if (!Directory.Exists(parent))
                {
                    return Reply(action, new JsonObject { ["name"] = "", ["errorMsg"] = NotFound }.ToJsonString());
                }
                Directory.CreateDirectory(Path.Combine(parent, name));
                return Reply(action, new JsonObject { ["name"] = name, ["errorMsg"] = null }.ToJsonString());
            case "renameFolder":
                // A failed move throws, which drops the connection; the UI then shows its common error.
                var rename = JsonNode.Parse((string)detail!)!;
                Directory.Move(Cloud((string)rename["existingPath"]!), Cloud((string)rename["newPath"]!));
                return Reply(action, "");
            case "getSyncFailList":
                Push(action + "Response", Page(_fails, detail));
                break;
            case "getSyncConflictList":
                Push(action + "Response", Page(_conflicts, detail));
                break;
            case "removeSyncFailItem" or "removeAllSyncFailList":
                var keys = JsonNode.Parse((string)detail!)!.AsArray().Select(k => (string?)k).ToList();
                _fails.RemoveAll(f => keys.Contains((string?)f["Key"]));
                break;
            case "removeSyncConflictItem":
                _conflicts.RemoveAll(c => (string?)c["Key"] == (string?)detail);
                break;
            case "removeAllSyncConflictList":
                _conflicts.Clear();
                break;
            case "getFaqLinks":
                Push(action + "Response", new JsonArray());
                break;
            case "openSettingsDialog":
                Push("showSettingDlg", new JsonObject { ["TabID"] = "TabBasic", ["IsShow"] = true });
                break;
            case "openNoticeDialog":
                Push("setNoticeList", """{"data":[]}""");
                Push("handleWindowsDisplay", new JsonObject { ["window"] = "noticeListDisplay", ["show"] = true });
                break;
            case "openLoginDialog" or "logout":
                SignIn(action != "logout");
                break;
            case "pauseSync" or "resumeSync":
                _paused = action == "pauseSync";
                Push("updateSyncStatus", Status());
                Push("refreshTraySettingContextMenuResponse", TrayMenu());
                break;
            case "refreshTraySettingContextMenu":
                Push(action + "Response", TrayMenu());
                break;
            case "adjustLogLevel":
                _trace = (bool)detail!["IsTrace"]!;
                break;
            case "doSendlog":
                // No log is uploaded here, so the send is reported as not done.
                Push(action, Sendlog());
                break;
        }
        return null;
    }

    private static string Reply(string action, JsonNode? detail)
    {
        var message = new JsonObject { ["action"] = action };
        if (detail != null)
        {
            message["detail"] = detail;
        }
        return message.ToJsonString();
    }

    public void Push(string action, JsonNode? detail = null) => _pushes.Writer.TryWrite(Reply(action, detail));

    private void SignIn(bool signedIn)
    {
        Push(signedIn ? "login" : "logout", signedIn ? new JsonObject { ["Email"] = $"{Environment.UserName}@{Environment.MachineName}" } : null);
        Push("notifyLoginStatus", new JsonObject { ["IsLogin"] = signedIn });
    }

    private JsonObject Status() => new() { ["Status"] = _paused ? 2 : 0, ["FailAndConflictCount"] = _fails.Count + _conflicts.Count };

    private JsonObject TrayMenu() => new() { ["IsSyncStop"] = _paused, ["HaveActiveSyncFolder"] = _pairs.Any(p => (bool)p["valid"]!) };

    private JsonObject Sendlog() => new() { ["IsTrace"] = _trace, ["IsExplorerActive"] = Process.GetProcessesByName("explorer").Length > 0, ["SendSuccess"] = false };

    private void UseProxy(string use)
    {
        foreach (var key in new[] { "UseSystemProxy", "UseManualProxy", "NotUseProxy" })
        {
            _proxy[key] = key == use;
        }
    }

    private static void Copy(JsonNode? from, JsonObject to)
    {
        foreach (var (key, value) in from!.AsObject())
        {
            to[key] = value?.DeepClone();
        }
    }

    private static JsonObject Page(List<JsonObject> items, JsonNode? detail) => new()
    {
        ["Items"] = new JsonArray([.. items.Take((int)JsonNode.Parse((string)detail!)!["count"]!).Select(i => i.DeepClone())]),
        ["Total"] = items.Count,
    };

    private static bool Same(JsonNode a, JsonNode b) =>
        (string?)a["computerSyncPath"] == (string?)b["computerSyncPath"] && (string?)a["cloudSyncPath"] == (string?)b["cloudSyncPath"];

    private static string Name(string path) => path.Split('\\', '/').LastOrDefault(s => s != "") ?? "";

    /// <summary>
    /// A cloud path such as \Docs\Work, the form the UI builds, as a folder under the cloud folder.
    /// </summary>
    private string Cloud(string path) => Path.Combine([cloudFolder, .. path.Split(['\\', '/'], StringSplitOptions.RemoveEmptyEntries)]);

    /// <summary>
    /// "ok", or the UI's resource key for a missing folder.
    /// </summary>
    private static string Check(string folder) => Directory.Exists(folder) ? "ok" : NotFound;

    private JsonObject Node(string path, bool isRoot)
    {
        var folders = Directory.GetDirectories(Cloud(path));
        return new JsonObject
        {
            ["hasChildNode"] = folders.Length > 0,
            ["path"] = path,
            ["folderNm"] = Name(isRoot ? Path.GetFullPath(cloudFolder) : path),
            ["isUnfolded"] = false,
            ["isSelected"] = false,
            ["isRoot"] = isRoot,
            ["childNodes"] = isRoot ? new JsonArray([.. folders.Select(f => Node(path + "\\" + Path.GetFileName(f), false))]) : null,
        };
    }
}
