/*
 * Declares notice actions, all void; UpgradeVersion is overloaded to take either a
 * NoticeAlertModel or a NoticeModel message.
 */
using StorageService.UICore.Models;

namespace StorageService.UICore.Services.Interface;
public interface INoticePipeService {
    void UpgradeVersion(NoticeAlertModel message);
    void UpgradeVersion(NoticeModel message);
    void ShowNoticeDetail(NoticeModel notice);
    void RenewNoticePopupTime(NoticeAlertModel message);
}
