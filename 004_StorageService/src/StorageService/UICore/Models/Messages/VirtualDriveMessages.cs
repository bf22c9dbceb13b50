/*
 * One message broadcasts an updated VirtualDriveInfo. The other is a request that a recipient
 * answers with the current VirtualDriveInfo.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;
using StorageService.UICore.Models.Settings;

namespace StorageService.UICore.Models.Messages
{
    public class VirtualDriveUpdateMessages : ValueChangedMessage<VirtualDriveInfo>
    {
        public VirtualDriveUpdateMessages(VirtualDriveInfo info) : base(info)
        {
        }
    }

    public class GetVirtualDriveInfoMessages : RequestMessage<VirtualDriveInfo>
    {
    }
}
