/*
 * Fetches the device ID as a string through a synchronous pipe query and returns the reply without
 * any check.
 */
using StorageService.UICore.Comm;
using StorageService.UICore.Models;
using StorageService.UICore.Services.Interface;

namespace Services.PipeService
{
    public class LoggerPipeService : ILoggerPipeService
    {
        public string GetDeviceID()
        {
            var pipeManager = new PipeManager();
            return pipeManager.QueryAndGetResult<string>("getDeviceId");
        }
        
    }
}
