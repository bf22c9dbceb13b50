/*
 * Every test shares the one EnginePipes fixture of the collection but builds its own client
 * through pipes.Client(), so connections are never shared between tests. PipeManager is used as
 * constructed, while AsyncPipeManager needs Connect first, which the Connected helper does. Tests
 * of pushes do not send and await a reply; they poll the fixture's list of messages that reached
 * the UI pipe, which keeps growing for the life of the fixture.
 */
using System.Collections;
using System.Text.Json;
using StorageService.UICore.Comm;
using StorageService.UICore.Models;

namespace StorageService.Tests.UICore;

/// <summary>
/// PipeManager and AsyncPipeManager as the pipe services use them, against the stand-in engine.
/// A notification and the query that reads its effect go over one connection, which the engine
/// reads in order.
/// </summary>
[Collection(EnginePipesCollection.Name)]
public class PipeManagerTests(EnginePipes pipes)
{
    /// <summary>
    /// A fresh connected manager per test, since AsyncPipeManager's queries and notifications need
    /// Connect to have finished.
    /// </summary>
    private async Task<AsyncPipeManager> Connected()
    {
        var manager = new AsyncPipeManager(pipes.Client());
        await manager.Connect();
        return manager;
    }

    [Fact]
    public void PipeManager_reads_a_typed_reply()
    {
        // global:: names the top-level Models namespace, so lookup from the enclosing namespaces
        // cannot bind a different Models.
        var info = new PipeManager(pipes.Client()).QueryAndGetResult<global::Models.InfoSettingModel>(PipeActionString.GetInfoSetting);

        Assert.Equal(Environment.MachineName, info!.DeviceId);
        Assert.True(info.TotalBytes > 0);
    }

    [Fact]
    public void PipeManager_notify_sets_what_a_later_query_reads()
    {
        var manager = new PipeManager(pipes.Client());

        // The three flags take mixed values, so a swapped or ignored field shows up in the tuple
        // comparison below.
        manager.Notify("setFileNotiSetting", new global::Models.FileInfoSettingModel { FileUpdateNoti = false, LockUnlockNoti = true, InviteMemberNoti = false });
        var read = manager.QueryAndGetResult<global::Models.FileInfoSettingModel>("getFileNotiSetting")!;

        Assert.Equal((false, true, false), (read.FileUpdateNoti, read.LockUnlockNoti, read.InviteMemberNoti));
    }

    [Fact]
    public void PipeManager_lists_a_sync_pair_once_added()
    {
        var manager = new PipeManager(pipes.Client());
        // The fixture's temporary directory is used as the local side because it exists on disk.
        var pair = new Syncc11AddItem { computerSyncPath = pipes.Cloud, cloudSyncPath = @"\Docs" };

        // Here the detail is the pair already serialized to a JSON string, not the model object.
        manager.Notify(new PipeMessageModel { Action = PipeActionString.AddSyncItem, Detail = JsonSerializer.Serialize(pair) });
        // The reply is read as a plain IList and cast, since the converter yields a
        // List<Sync11Model> for this action.
        var listed = manager.QueryAndGetResult<IList>(PipeActionString.GetSyncItems)!.Cast<Sync11Model>();

        // Contains rather than Single, because other tests share the engine and may add pairs of
        // their own; cloudSyncDir "Docs" is the cloud path without its leading backslash.
        Assert.Contains(listed, p => p.computerSyncPath == pipes.Cloud && p.cloudSyncPath == @"\Docs" && p.cloudSyncDir == "Docs" && p.valid);
    }

    [Fact]
    public void PipeManager_gives_null_when_the_engine_drops_the_query()
    {
        // The folder to rename does not exist, and the test expects no reply, which the manager
        // returns as null.
        var rename = JsonSerializer.Serialize(new Sync11RenameFolder { existingPath = @"\missing", newPath = @"\renamed" });

        Assert.Null(new PipeManager(pipes.Client()).QueryAndGetResult(new PipeMessageModel { Action = PipeActionString.RenameFolder, Detail = rename }));
    }

    [Fact]
    public async Task AsyncPipeManager_reads_a_typed_reply_to_an_action_alone()
    {
        var manager = await Connected();

        Assert.Equal(Environment.MachineName, await manager.QueryAndGetResult<string>(PipeActionString.GetDeviceId));
    }

    [Fact]
    public async Task AsyncPipeManager_reads_a_raw_text_reply_and_the_setting_it_made()
    {
        var manager = await Connected();

        // The message goes as raw JSON text, with port and flags as strings, and the reply comes
        // back as plain text.
        var reply = await manager.QueryAndGetResult("""{"action":"connectManualProxy","detail":{"proxyType":"SOCKS","serverIp":"proxy.test","serverPort":"3128","userId":"u","password":"p","fromManualProxy":"true","fromSystemProxy":"false"}}""");
        var setting = await manager.QueryAndGetResult<ConnectSettingModel>(PipeActionString.GetProxySetting);

        Assert.Equal("success", reply);
        Assert.Equal((true, false, "proxy.test", "3128"), (setting!.UseManualProxy, setting.NotUseProxy, setting.ServerIp, setting.ServerPort));
    }

    [Fact]
    public async Task A_notify_of_an_action_alone_brings_the_engines_push_to_the_UI_pipe()
    {
        var manager = await Connected();

        // Only the action is sent; the effect is checked on the UI pipe, not in a reply.
        await manager.Notify<object>(PipeActionString.PauseSync);

        await pipes.Pushed<global::Models.TraySettingContextMenuModel>(m => m.IsSyncStop);
    }

    [Fact]
    public async Task The_engines_start_pushes_the_signed_in_account()
    {
        // The account was pushed when the fixture started the engine; it is still found because
        // pushes are never cleared.
        await pipes.Pushed<AccountDataModel>(a => a.Email.Contains('@'));
    }
}
