/*
 * Forwards notice actions as pipe notifications, each through a new PipeManager. Both
 * UpgradeVersion overloads send the same "doUpgrade" action; the argument type only decides which
 * model goes out as payload. Showing a notice's detail maps to the "selectNoticeList" action.
 */
using StorageService.UICore.Comm;
using StorageService.UICore.Models;
using StorageService.UICore.Services.Interface;

namespace Services.PipeService
{
    public class NoticePipeService : INoticePipeService
    {
        public void UpgradeVersion(NoticeAlertModel message)
        { 
            var pipeManager = new PipeManager();
            pipeManager.Notify("doUpgrade", message);
        }

        public void UpgradeVersion(NoticeModel message)
        {
            var pipeManager = new PipeManager();
            pipeManager.Notify("doUpgrade", message);
        }

        public void ShowNoticeDetail(NoticeModel notice)
        {
            var pipeManager = new PipeManager();
            pipeManager.Notify("selectNoticeList", notice);
        }

        public void RenewNoticePopupTime(NoticeAlertModel message)
        {
            var pipeManager = new PipeManager();
            pipeManager.Notify("renewNoticePopupTime", message);
        }

    }
}
