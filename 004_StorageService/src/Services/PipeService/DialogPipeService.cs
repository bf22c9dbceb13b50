/*
 * Sends dialog notifications through a fresh PipeManager per call: one toggles blocking of every
 * window, the other triggers a message-dialog callback.
 */
using StorageService.UICore.Comm;
using StorageService.UICore.Services.Interface;
using System;
using ZalneLix.Models.Dialog;

namespace Services.PipeService
{
    public class DialogPipeService : IDialogPipeService
    {
        public void BlockAllWindows(bool enabled)
        {
            var pipeManager = new PipeManager();
            var content = new DialogContentModel(enabled);
            pipeManager.Notify("blockAllWindows", content);
        }

        public void ExecuteCallback(string callbackIds, string key)
        {
            // Expects "callbackId,unusedCallbackId"; with no comma ids[1] throws
            // IndexOutOfRangeException, and parts after the second are dropped.
            var ids = callbackIds.Split(','); // callbackId,unusedCallbackId
            var pipeManager = new PipeManager();
            var content = new MessageDlgCallbackModel() {CallbackId = ids[0], UnusedCallbackId = ids[1]};
            pipeManager.Notify("executeMessageDlgCallback", content);
        }
    }

}
