/*
 * Tells the pipe peer to close the onboarding dialog with a payload-less notification, using a
 * fresh PipeManager each time.
 */
using StorageService.UICore.Comm;
using StorageService.UICore.Services.Interface;

namespace Services.PipeService
{
    public class OnboardPipeService : IOnboardPipeService
    {
        public void CloseOnboardDialog()
        {
            var pipeManager = new PipeManager();
            pipeManager.Notify<object>("closeOnboardDialog", null);
        }
    }

}
