/*
 * Message types for the CommunityToolkit messenger. The ValueChangedMessage subclasses carry a
 * login list, proxy information or a changed flag to recipients as Value. GotoExplorerMessage is a
 * request that a recipient answers with a bool.
 */
using System.Collections.Generic;
using System.Reflection.Metadata;
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace StorageService.UICore.Models.Messages
{
    public class UpdateLoginListMessages : ValueChangedMessage<List<LoginData>>
    {
        public UpdateLoginListMessages(List<LoginData> logins): base(logins)
        {
            
        }
    }

    public class GotoExplorerMessage : RequestMessage<bool>
    {
        /// <summary>
        /// Set from the constructor so recipients can tell which object sent the request.
        /// </summary>
        public object? Sender;

        public GotoExplorerMessage(object sender)
        {
            this.Sender = sender;
        }
    }

    public class NotiAuthenticationFail : ValueChangedMessage<SystemProxyModel>
    {
        public NotiAuthenticationFail(SystemProxyModel info) : base(info)
        {
        }
    }

    public class NotiSystemProxyChanged : ValueChangedMessage<SystemProxyModel>
    {
        public NotiSystemProxyChanged(SystemProxyModel info) : base(info)
        {
        }
    }

    public class NotiManualProxyInfoChanged : ValueChangedMessage<bool>
    {
        /// <summary>
        /// With no argument, the message carries false.
        /// </summary>
        public NotiManualProxyInfoChanged(bool isChanged = false) : base(isChanged)
        {
        }
    }
}
