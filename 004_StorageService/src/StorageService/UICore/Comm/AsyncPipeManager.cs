/*
 * Wraps an NPipeClient so callers can send pipe messages as raw text, as PipeMessageModel objects,
 * or as an action name plus a detail object, and await the outcome. Every overload ends in the
 * string methods, which turn text into UTF-8 bytes for the client. The model overloads serialize
 * through PipeMessageConverter, so the type of a reply's detail is chosen by the reply's action.
 * The constructor does not connect; Connect is a separate call the caller awaits.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using CalriRen.NLogger;
using CalriRen.NPipe;
using StorageService.UICore.Models;
using static System.Text.Encoding;
using System.Text.Json;

namespace StorageService.UICore.Comm
{
    public class AsyncPipeManager
    {
        /// <summary>
        /// Field initializers run before either constructor body, so the logger exists when the
        /// client receives it. GetRequiredService throws if no ILoggerService is registered in the
        /// default container.
        /// </summary>
        private readonly ILoggerService loggerService = Ioc.Default.GetRequiredService<ILoggerService>();
        private readonly JsonSerializerOptions options;
        private readonly NPipeClient pipe;

        public AsyncPipeManager() : this(new NPipeClient(AppConfig.PipeServerName, AppConfig.PipeName))
        {
        }

        public AsyncPipeManager(NPipeClient client)
        {
            pipe = client;
            pipe.SetLogger(loggerService);

            // Every serialize and deserialize call in this class uses these options, and the
            // converter is their only custom setting; it handles the outer action/detail envelope.
            options = new JsonSerializerOptions
            {
                Converters = { new PipeMessageConverter() },
            };
        }

        public Task Connect()
        {
            return pipe.ConnectAsync();
        }

        public Task Notify(string data)
        {
            var buffer = UTF8.GetBytes(data);
            return pipe.NotifyAsync(buffer);
        }

        public Task Notify(PipeMessageModel message)
        {
            var buffer = JsonSerializer.Serialize(message, options);
            return Notify(buffer);
        }

        public Task Notify<TDetail>(string action, TDetail? detail = null)
            where TDetail : class
        {
            var message = new PipeMessageModel { Action = action, Detail = detail };
            return Notify(message);
        }

        public async Task<string?> QueryAndGetResult(string data)
        {
            var buffer = UTF8.GetBytes(data);
            var result = await pipe.QueryAndGetResultAsync(buffer);
            // A null reply is logged and returned as null instead of being decoded.
            if (result == null)
            {
                loggerService.Debug("AsyncPipeManager QueryAndGetResult receive null message");
                return null;
            }

            var text = UTF8.GetString(result);
            loggerService.Debug($"AsyncPipeManager QueryAndGetResult: {text}");
            return text;
        }

        public async Task<PipeMessageModel?> QueryAndGetResult(PipeMessageModel model)
        {
            var data = JsonSerializer.Serialize(model, options);
            var result = await QueryAndGetResult(data);

            if (result == null)
            {
                return null;
            }

            return JsonSerializer.Deserialize<PipeMessageModel>(result, options);
        }

        public async Task<TDetail?> QueryAndGetResult<TDetail>(string action, TDetail? detail = null)
            where TDetail : class
        {
            var model = new PipeMessageModel
            {
                Action = action,
                Detail = detail,
            };

            var result = await QueryAndGetResult(model);
            // The detail's type comes from the reply's action in PipeMessageConverter, not from
            // TDetail, so the cast throws InvalidCastException if the two differ, and an
            // unrecognised reply action gives null. For example, a getDeviceId reply carries a
            // string, so TDetail must be string.
            return result == null ? default : (TDetail?)result.Detail;
        }
    }
}
