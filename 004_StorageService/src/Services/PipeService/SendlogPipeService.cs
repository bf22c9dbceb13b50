/*
 * Routes log-collection commands and one status query over the pipe, with a new PipeManager per
 * call. AdjustLogLevel wraps the trace flag in a SendlogModel, while SendLog and SupportMsg notify
 * with a null payload typed as SendlogModel.
 */
using StorageService.UICore.Comm;
using StorageService.UICore.Models;
using StorageService.UICore.Services.Interface;

namespace Services.PipeService
{
    public class SendlogPipeService : ISendlogPipeService
    {
        public void AdjustLogLevel(bool isTrace)
        {
            var pipeManager = new PipeManager();
            var model = new SendlogModel(isTrace);
            pipeManager.Notify("adjustLogLevel", model);
        }

        public bool CheckExplorerActive()
        {
            var pipeManager = new PipeManager();
            var result = pipeManager.QueryAndGetResult<SendlogModel>("isExplorerActive");
            // A missing reply reads as false.
            return result?.IsExplorerActive ?? false;
        }

        public void SendLog()
        {
            var pipeManager = new PipeManager();
            pipeManager.Notify<SendlogModel>("doSendlog", null);
        }

        public void SupportMsg()
        {
            var pipeManager = new PipeManager();
            pipeManager.Notify<SendlogModel>("sendlogSupportMsg", null);
        }
    }
}
