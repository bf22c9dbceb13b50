/*
 * Converts the pipe's JSON envelope, an object with an "action" string and an optional "detail",
 * to and from PipeMessageModel. Writing needs no table: the detail object is serialized as it is
 * given. Reading picks the concrete detail type from the action name by exact, case-sensitive
 * comparison, so the same JSON detail can become different objects for different actions, and
 * several actions share one type. Actions without a branch get a null detail, so a new message
 * type needs its own branch here before its payload reaches callers.
 */
using StorageService.UICore.Models;
using StorageService.UICore.Models.Settings;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace StorageService.UICore.Comm
{
    public class PipeMessageConverter : JsonConverter<PipeMessageModel>
    {
        public override PipeMessageModel Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            // ParseValue consumes exactly one JSON value and leaves the reader after the envelope.
            // The document is disposed when Read returns, so the detail is copied out as raw text
            // or strings first.
            using var doc = JsonDocument.ParseValue(ref reader);
            var root = doc.RootElement;
            // GetProperty throws KeyNotFoundException when "action" is missing, and GetString
            // throws if it is not a string. A JSON null action becomes an empty string and falls
            // through to the final else.
            var action = root.GetProperty("action").GetString();
            var model = new PipeMessageModel
            {
                Action = action ?? string.Empty
            };

            // Each typed branch passes the detail's raw JSON text to a nested Deserialize with the
            // same options. A missing "detail" therefore throws KeyNotFoundException, and a JSON
            // null detail gives null for class types.
            if (action == "login")
            {
                model.Detail = JsonSerializer.Deserialize<AccountDataModel>(
                    root.GetProperty("detail").GetRawText(), options);
            }
            else if (action == "updateSyncItem")
            {
                model.Detail = JsonSerializer.Deserialize<SyncItemModel>(
                 root.GetProperty("detail").GetRawText(), options);
            }
            else if (action == "updateSyncStatus")
            {
                model.Detail = JsonSerializer.Deserialize<SyncStatusModel>(
                 root.GetProperty("detail").GetRawText(), options);
            }
            else if (action == "updateSyncProgress")
            {
                model.Detail = JsonSerializer.Deserialize<SyncProgressModel>(
                 root.GetProperty("detail").GetRawText(), options);
            }
            else if (action == "showTrayDialog")
            {
                model.Detail = JsonSerializer.Deserialize<TrayWindowModel>(
                 root.GetProperty("detail").GetRawText(), options);
            }
            else if (action == "showSettingDlg")
            {
                model.Detail = JsonSerializer.Deserialize<SettingTabModel>(
                 root.GetProperty("detail").GetRawText(), options);
            }
            else if (action == "getFileNotiSetting")
            {
                // The global:: prefix selects a root-level Models namespace, not the
                // StorageService.UICore.Models namespace imported above.
                model.Detail = JsonSerializer.Deserialize<global::Models.FileInfoSettingModel>(
                 root.GetProperty("detail").GetRawText(), options);
            }
            else if (action == "getProxySettingResponse")
            {
                model.Detail = JsonSerializer.Deserialize<ConnectSettingModel>(
                    root.GetProperty("detail").GetRawText(), options);
            }
            else if (action == "getProxyUsageInfo")
            {
                model.Detail = JsonSerializer.Deserialize<global::Models.ProxyUsageModel>(
                  root.GetProperty("detail").GetRawText(), options);
            }
            else if (action == "getInfoSetting")
            {
                model.Detail = JsonSerializer.Deserialize<global::Models.InfoSettingModel>(
                    root.GetProperty("detail").GetRawText(), options);
            }
            else if (action == "setNoticeList")
            {
                // Here the detail is itself a string that holds JSON, so GetString throws unless
                // the detail is a string or null.
                string? detailString = root.GetProperty("detail").GetString();
                if (detailString != null && detailString != string.Empty)
                {
                    // The inner text must be an object with a "data" array. For example, an inner
                    // text of {"data":[]} gives an empty list, while a missing "data" throws.
                    using var document = JsonDocument.Parse(detailString);
                    model.Detail = JsonSerializer.Deserialize<List<NoticeModel>>(
                        document.RootElement.GetProperty("data").GetRawText(), options);
                }
                else
                {
                    // A null or empty detail string still yields an empty list, never null.
                    model.Detail = new List<NoticeModel>();
                }
            }
            else if (action == "handleWindowsDisplay")
            {
                model.Detail = JsonSerializer.Deserialize<WindowDetail>(
                    root.GetProperty("detail").GetRawText(), options);
            }
            else if (action == "setNoticeDetail")
            {
                model.Detail = JsonSerializer.Deserialize<NoticeDetailModel>(
                    root.GetProperty("detail").GetRawText(), options);
            }
            else if (action == "showNoticeUpdateAlert")
            {
                model.Detail = JsonSerializer.Deserialize<NoticeAlertModel>(
                    root.GetProperty("detail").GetRawText(), options);
            }
            else if (action == "getSyncItems")
            {
                // This payload is double-encoded: the first Deserialize unwraps a JSON string, and
                // the second parses its contents. For example, a detail that is the JSON string
                // "[]" unwraps to [] and then becomes an empty List<Sync11Model>.
                var jsonString = JsonSerializer.Deserialize<string?>(
                    root.GetProperty("detail").GetRawText(), options);

                if (jsonString != null)
                {
                    model.Detail = JsonSerializer.Deserialize<List<Sync11Model>>(jsonString, options);
                }
                else
                {
                    model.Detail = null;
                }
            }
            else if (action == "validateSyncItemPath")
            {
                // The same two-step unwrapping applies, ending in Sync11ValidatePathRes.
                var jsonString = JsonSerializer.Deserialize<string?>(
                    root.GetProperty("detail").GetRawText(), options);

                if (jsonString != null)
                {
                    model.Detail = JsonSerializer.Deserialize<Sync11ValidatePathRes>(jsonString, options);
                }
                else
                {
                    model.Detail = null;
                }
            }
            else if (action == "getRootNode")
            {
                var jsonString = JsonSerializer.Deserialize<string?>(
                    root.GetProperty("detail").GetRawText(), options);

                if (jsonString != null)
                {
                    // Any exception from the inner parse is caught, including text that is not
                    // JSON at all, and the unwrapped string is kept as the error message. Callers
                    // must therefore check whether Detail is a Sync11TreeViewNode or a
                    // Sync11TreeViewNodeError.
                    try
                    {
                        model.Detail = JsonSerializer.Deserialize<Sync11TreeViewNode>(jsonString, options);
                    }
                    catch
                    {
                        model.Detail = new Sync11TreeViewNodeError { ErrorMsg = jsonString };
                    }
                }
                else
                {
                    model.Detail = null;
                }
            }
            else if (action == "getChildFolderNames")
            {
                var jsonString = JsonSerializer.Deserialize<string?>(
                    root.GetProperty("detail").GetRawText(), options);

                if (jsonString != null)
                {
                    // The unwrapped text must be a JSON array of strings.
                    model.Detail = JsonSerializer.Deserialize<List<string>>(jsonString, options);
                }
                else
                {
                    model.Detail = null;
                }
            }
            else if (action == "createFolder")
            {
                var jsonString = JsonSerializer.Deserialize<string?>(
                    root.GetProperty("detail").GetRawText(), options);

                if (jsonString != null)
                {
                    model.Detail = JsonSerializer.Deserialize<Sync11CreateFolderResult>(jsonString, options);
                }
                else
                {
                    model.Detail = null;
                }
            }
            else if (action == "renameFolder")
            {
                // The three path actions carry the detail as a single JSON string, not
                // double-encoded, and the unwrapped text itself becomes the Detail.
                model.Detail = JsonSerializer.Deserialize<string>(
                    root.GetProperty("detail").GetRawText(), options);
            }
            else if (action == "validateLocalPath")
            {
                model.Detail = JsonSerializer.Deserialize<string>(
                    root.GetProperty("detail").GetRawText(), options);
            }
            else if (action == "validateServerPath")
            {
                model.Detail = JsonSerializer.Deserialize<string>(
                    root.GetProperty("detail").GetRawText(), options);
            }
            else if (action == "notifySync11Error")
            {
                model.Detail = JsonSerializer.Deserialize<Sync11UpdateItemError>(
                    root.GetProperty("detail").GetRawText(), options);
            }
            else if (action == "getSyncFailListResponse")
            {
                model.Detail = JsonSerializer.Deserialize<SyncFailModel>(
                  root.GetProperty("detail").GetRawText(), options);
            }
            else if (action == "getFaqLinksResponse")
            {
                var rawText = root.GetProperty("detail").GetRawText();
                try
                {
                    // Both a JSON null and any parse failure become an empty list, so this action
                    // never leaves Detail null once "detail" is present.
                    model.Detail = JsonSerializer.Deserialize<List<FaqLinkItem>>(rawText, options) ?? new List<FaqLinkItem>();
                }
                catch (Exception)
                {
                    model.Detail = new List<FaqLinkItem>();
                }
            }
            else if (action == "getSyncConflictListResponse")
            {
                model.Detail = JsonSerializer.Deserialize<SyncConflictModel>(
                  root.GetProperty("detail").GetRawText(), options);
            }
            else if (action == "initBaseConfig")
            {
                model.Detail = JsonSerializer.Deserialize<BasicSettngsModel>(
                    root.GetProperty("detail").GetRawText(), options);
            }
            else if (action == "goToDriveExplorer")
            {
                model.Detail = JsonSerializer.Deserialize<VirtualDriveInfo>(
                   root.GetProperty("detail").GetRawText(), options);
            }
            else if (action == "getLogInList")
            {
                model.Detail = JsonSerializer.Deserialize<List<LoginData>>(
                   root.GetProperty("detail").GetRawText(), options);
            }
            else if (action == "setSettings")
            {
                model.Detail = JsonSerializer.Deserialize<SettingModels>(
                   root.GetProperty("detail").GetRawText(), options);
            }
            else if (action == "updateVirtualDrive")
            {
                // This reads the same VirtualDriveInfo type as goToDriveExplorer.
                model.Detail = JsonSerializer.Deserialize<VirtualDriveInfo>(
                  root.GetProperty("detail").GetRawText(), options);
            }
            else if (action == "getUploadStatus" || action == "getIsUseDrive" || action == "setUseVirtualDrive")
            {
                // Detail becomes a boxed bool, and anything other than JSON true or false throws,
                // null included.
                model.Detail = JsonSerializer.Deserialize<bool>(
                  root.GetProperty("detail").GetRawText(), options);
            }
            else if (action == "isExplorerActive" || action == "doSendlog")
            {
                // Both actions share SendlogModel.
                model.Detail = JsonSerializer.Deserialize<SendlogModel>(
                  root.GetProperty("detail").GetRawText(), options);
            }
            else if (action == "getUpgradeStatus")
            {
                // This reuses the InfoSettingModel that getInfoSetting reads.
                model.Detail = JsonSerializer.Deserialize<global::Models.InfoSettingModel>(
                  root.GetProperty("detail").GetRawText(), options);
            }
            else if (action == "setConditionalAccessPolicy")
            {
                model.Detail = JsonSerializer.Deserialize<ConditionalAccessPolicyModel>(
                  root.GetProperty("detail").GetRawText(), options);
            }
            else if (action == "canAccessService")
            {
                // This reads the same model as setConditionalAccessPolicy.
                model.Detail = JsonSerializer.Deserialize<ConditionalAccessPolicyModel>(
                  root.GetProperty("detail").GetRawText(), options);
            }
            else if (action == "showWindow")
            {
                model.Detail = JsonSerializer.Deserialize<global::Models.ShowWindowModel>(
                    root.GetProperty("detail").GetRawText(), options);
            }
            else if (action == "notifyLoginStatus")
            {
                model.Detail = JsonSerializer.Deserialize<LoginStatus>(
                    root.GetProperty("detail").GetRawText(), options);
            }
            else if (action == "refreshTraySettingContextMenuResponse")
            {
                model.Detail = JsonSerializer.Deserialize<global::Models.TraySettingContextMenuModel>(
                    root.GetProperty("detail").GetRawText(), options);
            }
            else if (action == "notifyNetworkChanged")
            {
                model.Detail = JsonSerializer.Deserialize<global::Models.NetworkModel>(
                    root.GetProperty("detail").GetRawText(), options);
            }
            else if (action == "setDomainAcl")
            {
                model.Detail = JsonSerializer.Deserialize<DomainAclModel>(
                    root.GetProperty("detail").GetRawText(), options);
            }
            else if (action == "getSystemProxyInfo" || action == "notifyProxyAuthenticateFail"
                        || action == "notifySystemProxySettingChanged")
            {
                // All three proxy actions share the SystemProxyModel shape.
                model.Detail = JsonSerializer.Deserialize<SystemProxyModel>(
                    root.GetProperty("detail").GetRawText(), options);
            }
            else if (action == "showMessageDlg")
            {
                model.Detail = JsonSerializer.Deserialize<ZalneLix.Models.Dialog.MessageDlgModel>(
                    root.GetProperty("detail").GetRawText(), options);
            }
            else if (action == "getLocalString")
            {
                model.Detail = JsonSerializer.Deserialize<LocalizedStringsModel>(
                    root.GetProperty("detail").GetRawText(), options);
            }
            else if (action == "getDeviceId")
            {
                // If "DeviceId" is absent the detail stays null.
                var detail = root.GetProperty("detail");
                // TryGetProperty throws InvalidOperationException when the detail is not a JSON
                // object, and its name lookup is case-sensitive.
                if (detail.TryGetProperty("DeviceId", out var deviceId))
                {
                    // The Detail here is the bare DeviceId string, not a model. A JSON null
                    // DeviceId gives null, and a non-string value throws.
                    model.Detail = deviceId.GetString();
                }
            }
            else
            {
                // Unknown actions, an empty one included, still read without error, but their
                // detail is dropped even when it is present.
                model.Detail = null;
            }

            return model;
        }

        public override void Write(Utf8JsonWriter writer, PipeMessageModel value, JsonSerializerOptions options)
        {
            writer.WriteStartObject();
            // A null Action is written as JSON null, which Read turns back into an empty string.
            writer.WriteString("action", value.Action);
            // A null Detail leaves out the property entirely. Reading such a message back throws
            // for any action whose branch calls GetProperty("detail"), login for example.
            if (value.Detail != null)
            {
                writer.WritePropertyName("detail");
                // Nested serialization reuses the caller's options, so a PipeMessageModel inside a
                // detail also passes through this converter.
                JsonSerializer.Serialize(writer, value.Detail, options);
            }
            writer.WriteEndObject();
        }
    }

    /// <summary>
    /// Holds handleWindowsDisplay details. The managers' options set no naming policy or
    /// case-insensitive matching, so these lowercase property names must match the JSON keys
    /// exactly, e.g. {"window":"main","show":true}.
    /// </summary>
    public class WindowDetail
    {
        public string? window { get; set; }
        public bool show { get; set; }
    }
}
