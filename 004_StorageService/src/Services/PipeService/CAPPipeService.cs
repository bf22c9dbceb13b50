/*
 * Bridges conditional-access checks and commands to the pipe peer, using a new PipeManager per
 * call so calls share no state. CheckAccess queries a flag; Logout and Refresh notify with an
 * empty JSON object.
 */
using StorageService.UICore.Models;
using StorageService.UICore.Services.Interface;
using StorageService.UICore.Comm;


namespace Services.PipeService
{
    public class CAPPipeService : ICAPPipeService
    {
        public bool CheckAccess()
        {
            var pipeManager = new PipeManager();
            var result = pipeManager.QueryAndGetResult<ConditionalAccessPolicyModel>("canAccessService");
            // No reply at all is treated as denied access.
            if (result == null)
            {
                return false;
            }
            return result.CanAccessService;
        }

        public void Logout()
        {
            var pipeManager = new PipeManager();
            pipeManager.Notify("capLogout", "{}");
        }

        public void Refresh()
        {
            var pipeManager = new PipeManager();
            pipeManager.Notify("capRefresh", "{}");
        }
    }
}
