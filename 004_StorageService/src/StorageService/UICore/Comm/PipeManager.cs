/*
 * Blocking counterpart to AsyncPipeManager, with the same text, model and action/detail overloads
 * and the same UTF-8 and PipeMessageConverter path. Each pipe call here waits until it finishes
 * before returning. The connection is opened inside the constructor, so creating the object waits
 * for the pipe, and a connect failure surfaces from the constructor.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using CalriRen.NLogger;
using CalriRen.NPipe;
using StorageService.UICore.Models;
using static System.Text.Encoding;
using System.Text.Json;

namespace StorageService.UICore.Comm
{
    public class PipeManager
    {
        private readonly ILoggerService loggerService = Ioc.Default.GetRequiredService<ILoggerService>();
        private JsonSerializerOptions options;
        private NPipeClient pipe;

        public PipeManager() : this(new NPipeClient(AppConfig.PipeServerName, AppConfig.PipeName))
        {
        }

        public PipeManager(NPipeClient client)
        {
            pipe = client;
            pipe.SetLogger(loggerService);

            options = new JsonSerializerOptions
            {
                Converters = { new PipeMessageConverter() },
            };

            // Task.Run moves the await onto the thread pool, so its continuation does not need the
            // caller's synchronization context while the caller blocks in Wait. A failed connect
            // is rethrown here wrapped in AggregateException.
            Task.Run(async () => await client.ConnectAsync()).Wait();
        }

        public void Notify(string data)
        {
            var buffer = UTF8.GetBytes(data);
            // Blocks until the notify completes; a failure arrives wrapped in AggregateException.
            Task.Run(async () => await pipe.NotifyAsync(buffer)).Wait();
        }

        public void Notify(PipeMessageModel message)
        {
            var buffer = JsonSerializer.Serialize(message, options);
            Notify(buffer);
        }

        /// <summary>
        /// Unlike the async manager's version, detail has no default value here, so callers must
        /// always pass it.
        /// </summary>
        public void Notify<TDetail>(string action, TDetail detail)
            where TDetail : class
        {
            var message = new PipeMessageModel { Action = action, Detail = detail };
            Notify(message);
        }

        public string? QueryAndGetResult(string data)
        {
            var buffer = UTF8.GetBytes(data);
            // Result blocks in the same way Wait does in the constructor, and wraps failures in
            // AggregateException in the same way.
            var result = Task.Run(async () => await pipe.QueryAndGetResultAsync(buffer)).Result;
            if (result == null)
            {
                loggerService.Debug("PipeManager QueryAndGetResult receive null message");
                return null;
            }

            var text = UTF8.GetString(result);
            loggerService.Debug($"PipeManager QueryAndGetResult: {text}");
            return text;
        }

        public PipeMessageModel? QueryAndGetResult(PipeMessageModel model)
        {
            var data = JsonSerializer.Serialize(model, options);
            var result = QueryAndGetResult(data);

            if (result != null)
            {
                return JsonSerializer.Deserialize<PipeMessageModel>(result, options);
            }

            return null;
        }

        public TDetail? QueryAndGetResult<TDetail>(string action, TDetail? detail = null)
            where TDetail : class
        {
            var model = new PipeMessageModel
            {
                Action = action,
                Detail = detail,
            };

            var result = QueryAndGetResult(model);
            // As in the async manager, the cast throws if the converter chose a different type for
            // the reply's action, and an unrecognised action gives null.
            return result == null ? default : (TDetail?)result.Detail;
        }
    }
}
