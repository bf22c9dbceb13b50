/*
 * Sends the FAQ-link request as a one-way notification with no payload, so this call itself
 * returns no links.
 */
using StorageService.UICore.Comm;
using StorageService.UICore.Services.Interface;

namespace Services.PipeService
{
    public class FaqPipeService : IFaqPipeService
    {
        public void RequestFaqLinks()
        {
            var pipeManager = new PipeManager();
            pipeManager.Notify<object>("getFaqLinks", null);
        }
    }

}
