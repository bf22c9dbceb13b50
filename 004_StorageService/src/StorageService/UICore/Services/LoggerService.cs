/*
 * Writes UI log lines to a daily file and posts analytics events over HTTP, each through a
 * background consumer loop fed by a queue. WriteLog filters by the current level, stamps the
 * message and adds it to a queue that ProcessLogQueue drains into a file under local app data.
 * NLOGEvent builds a JSON event from device details gathered in the constructor and queues it for
 * ProcessNLogEventQueue, which posts it and reports failures back through WriteLog. The queues,
 * the cancellation source and the task fields are static and shared by every instance, so each
 * constructed instance starts two more loops reading the same queues, and the task fields keep
 * only the latest ones.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using Microsoft.Win32;
using CalriRen.NLogger;
using StorageService.UICore.Models;
using System.Collections.Concurrent;
using System.Net.Http;
using System.Text;
using System.Windows;
using TimeZoneConverter;
using StorageService.UICore.Services.Interface;

namespace StorageService.UICore.Services
{
    public class LoggerService : ILoggerService, IDisposable
    {
        private string _logFolderPath = string.Empty;
        private string _deviceId = string.Empty;
        private readonly int _windowsVersion;
        private readonly string _screenSize;
        private readonly string _locale;
        private readonly string _appVersion;
        private readonly string _inittime;
        private readonly string _timezone;

        private static Task? _logTask;
        private static Task? _nlogEventTask;

        /// <summary>
        /// Guards _logLevel, because WriteLog reads Level on whatever thread logs while another
        /// thread may set it.
        /// </summary>
        private readonly object _logLevelLock = new();
        private LogLevel _logLevel = AppConfig.LogLevel;
        /// <summary>
        /// The getter is private, so outside code can change the threshold but not read it; only
        /// WriteLog compares against it.
        /// </summary>
        public LogLevel Level
        {
            private get
            {
                lock (_logLevelLock)
                {
                    return _logLevel;
                }
            }
            set
            {
                lock (_logLevelLock)
                {
                    _logLevel = value;
                }
            }
        }

        /// <summary>
        /// Restores the level configured in AppConfig, undoing any earlier Level assignment.
        /// </summary>
        public void ResetLogLevel()
        {
            Level = AppConfig.LogLevel;
        }

        /// <summary>
        /// Static and shared by both loops; once it is cancelled, each loop exits as soon as its
        /// queue is empty.
        /// </summary>
        static private CancellationTokenSource _cts = new CancellationTokenSource();

        /// <summary>
        /// Unbounded queues, so Add never blocks, but it throws once CompleteAdding has been
        /// called.
        /// </summary>
        static private BlockingCollection<string> _logQueue = new BlockingCollection<string>();
        static private BlockingCollection<string> _nlogEventQueue = new BlockingCollection<string>();

        /// <summary>
        /// One static client is reused for every event post.
        /// </summary>
        private static readonly HttpClient _httpClient = new HttpClient();

        /// <summary>
        /// Resolved from the container on each access rather than stored; it is looked up whenever
        /// NLOGEvent still has no device id.
        /// </summary>
        private ILoggerPipeService _pipeService => Ioc.Default.GetRequiredService<ILoggerPipeService>();


        public LoggerService()
        {
            // Logs go to the AppName\Logs folder under local app data; CreateDirectory does
            // nothing if the folder already exists.
            _logFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), AppConfig.AppName + "\\Logs");
            Directory.CreateDirectory(_logFolderPath);
            // Build 22000 or higher gives 11, anything lower gives 10; for example, build 22631
            // gives 11 and build 19045 gives 10.
            _windowsVersion = Environment.OSVersion.Version.Build >= 22000 ? 11 : 10;

            double screenWidth = SystemParameters.PrimaryScreenWidth;
            double screenHeight = SystemParameters.PrimaryScreenHeight;
            // Width and height use default double formatting, so 1920 and 1080 give "1920x1080".
            this._screenSize = screenWidth.ToString() + "x" + screenHeight.ToString();
            // For example, culture en-US becomes en_US.
            this._locale = Thread.CurrentThread.CurrentCulture.Name.Replace('-', '_');
            // A missing value returns the empty-string default, while a missing registry key
            // returns null.
            this._appVersion = (string)Registry.GetValue("HKEY_LOCAL_MACHINE\\" + AppConfig.AppRegistryPath, "version", string.Empty);
            // Converts the local Windows time zone id to an IANA name for the event payload.
            _timezone = TZConvert.WindowsToIana(TimeZoneInfo.Local.Id);
            // The first launch for this user stores the current Unix milliseconds as "init"; later
            // launches read that value, so init_ts stays fixed across restarts.
            // A key that does not exist yet gives null, which counts as a first launch too.
            _inittime = (string?)Registry.GetValue("HKEY_CURRENT_USER\\" + AppConfig.AppRegistryPath, "init", "-1") ?? "-1";
            if (_inittime == "-1")
            {
                _inittime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds().ToString();
                Registry.SetValue("HKEY_CURRENT_USER\\" + AppConfig.AppRegistryPath, "init", _inittime);
            }

             // Starts both consumers on thread-pool threads, replacing whatever tasks the static
             // fields held before.
             _logTask = Task.Run(ProcessLogQueue);
             _nlogEventTask = Task.Run(ProcessNLogEventQueue);

        }

        private async Task ProcessLogQueue()
        {
            // Keeps running after cancellation until the queue is empty, so messages added before
            // Dispose are still written.
            while (!_cts.Token.IsCancellationRequested || _logQueue.Count > 0)
            {
                // The 100 ms timeout lets the loop recheck cancellation when no message arrives.
                if (_logQueue.TryTake(out var message, 100))
                {
                    // The file is chosen per message from the UTC date, so output moves to a new
                    // file at UTC midnight, while the timestamps inside the lines use local time.
                    var logFilePath = Path.Combine(
                        _logFolderPath,
                        $"UILog_{DateTime.UtcNow:yyyy-MM-dd}.txt"
                    );
                    var logMessage = message + Environment.NewLine;
                    await File.AppendAllTextAsync(logFilePath, logMessage);
                }
            }

        }

        private async Task ProcessNLogEventQueue()
        {
            string eventUrl = @"https://app-tracking-collector.example/nlog/api/v1/YOUR_APP_ID/event";

            // Same drain-then-exit rule as the log loop, so events queued before Dispose are still
            // sent.
            while (!_cts.Token.IsCancellationRequested || _nlogEventQueue.Count > 0)
            {
                if (_nlogEventQueue.TryTake(out var message, 100))
                {
                    try
                    {
                        var request = new HttpRequestMessage(HttpMethod.Post, eventUrl);
                        request.Content = new StringContent(message, Encoding.UTF8, "application/json");
                        // The User-Agent carries the Windows major number and the app version read
                        // in the constructor.
                        request.Headers.Add("User-Agent", $"nApps (Windows {_windowsVersion}; Microsoft x86_64; example_test; {_appVersion})");
                        // Account data is read at send time, so the cookie belongs to whoever is
                        // signed in when the event is posted, not when it was queued.
                        var accountData = Ioc.Default.GetRequiredService<AppStateModel>().AccountData;
                        if (accountData != null)
                        {
                            request.Headers.Add("Cookie", accountData.Cookie);
                        }
                        using var response = await _httpClient.SendAsync(request);

                        // A non-success status is only logged; the event is not sent again.
                        if (!response.IsSuccessStatusCode)
                        {
                            WriteLog(LogLevel.Error, $"NLOGEvent send fail: {response.StatusCode}");
                        }
                    }
                    catch (Exception ex)
                    {
                        // Send exceptions are logged, and the loop moves on to the next event.
                        WriteLog(LogLevel.Error, "NLOGEvent send exception: " + ex.Message);
                    }
                }
            }

        }

        public void Dispose()
        {
            // Cancelling first lets both loops stop once their queues drain; _cts is disposed
            // last, after both loops have finished reading its token.
            _cts.Cancel();
            // Calling Add after this point throws, so any WriteLog or NLOGEvent call made after
            // Dispose raises InvalidOperationException. The event sender writes its failures to
            // the log queue, so it finishes before that queue is completed.
            _nlogEventQueue.CompleteAdding();
            _nlogEventTask?.Wait();
            _logQueue.CompleteAdding();
            _logTask?.Wait();
            _cts.Dispose();
        }

        public void Critical(string message, bool nelo = false)
        {
            WriteLog(LogLevel.Critical, message, nelo);
        }

        public void Error(string message, bool nelo = false)
        {
            WriteLog(LogLevel.Error, message, nelo);
        }

        public void Warning(string message, bool nelo = false)
        {
            WriteLog(LogLevel.Warning, message, nelo);
        }

        public void Information(string message, bool nelo = false)
        {
            WriteLog(LogLevel.Information, message, nelo);
        }

        public void Debug(string message, bool nelo = false)
        {
            WriteLog(LogLevel.Debug, message, nelo);
        }

        public void Trace(string message, bool nelo = false)
        {
            WriteLog(LogLevel.Trace, message, nelo);
        }

        private void WriteLog(LogLevel level, string message, bool nelo = false)
        {
            // A message is queued only when its level is at or below Level in the enum's order;
            // any other message is dropped before it is formatted.
            if (level <= Level)
            {
                // Local time with milliseconds, giving lines such as "[14:03:07.125] [Error]
                // text".
                var timestamp = DateTime.Now.ToString("HH:mm:ss.fff");
                var logMessage = $"[{timestamp}] [{level}] {message}";
                _logQueue.Add(logMessage);
            }
        }

        public bool NLOGEvent(string screenName, string actCategory, string actName)
        {
            // The call itself is traced before its arguments are checked.
            WriteLog(LogLevel.Trace, $"NLOGEvent with parameter ({screenName}, {actCategory}, {actName})");

            // Only empty strings are rejected; a null argument passes this check.
            if (screenName == string.Empty || actCategory == string.Empty || actName == string.Empty)
            {
                WriteLog(LogLevel.Error, "NLOGEvent: Invalid parameter");
                return false;
            }

            string app_id = "YOUR_APP_ID";
            string location = "korea_real/korea";
            long send_ts = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

            // The device id is fetched through the pipe and cached; a null reply leaves the field
            // empty, so the next call asks again.
            if (_deviceId == string.Empty)
            {
                string? deviceId = _pipeService.GetDeviceID();
                _deviceId = deviceId ?? string.Empty;
            }
            // Each event gets a fresh uppercase, hyphenated GUID as its id.
            Guid uuid = Guid.NewGuid();
            string nlog_id = uuid.ToString("D").ToUpper();

            // send_ts serves both as the batch time and as the single event's evt_ts, and init_ts
            // is inserted unquoted as a number.
            string message = $@"
        		{{
                    ""corp"": ""examplecloud"",
        			""svc"" : ""works"",
        			""location"" : ""{location}"",
        			""send_ts"" : {send_ts},
        			""tool"" : {{
                        ""name"": ""custom"",
        				""ver"" : ""1.0.0""
        			}},
        			""usr"" : {{
                        ""ni"": ""{_deviceId}""
        			}},
        			""env"" : {{
                        ""device_model"": ""x64"",
        				""init_ts"" : {_inittime},
        				""platform_type"" : ""desktop"",
        				""app_ver"" : ""{_appVersion}"",
        				""os_ver"" : ""{_windowsVersion}"",
        				""network_type"" : ""etc"",
        				""timezone"" : ""{_timezone}"",
        				""os_type"" : ""windows"",
        				""app_id"" : ""{app_id}"",
        				""device_sr"" : ""{_screenSize}"",
        				""device_locale"" : ""{_locale}"",
        				""device_type"" : ""desktop""
        			}},
        			""evts"": [
        				{{
                            ""nlog_id"": ""{nlog_id}"",
        					""type"" : ""action"",
        					""evt_ts"" : {send_ts},
        					""screen_name"" : ""{screenName}"",
        					""act_cat"" : ""{actCategory}"",
        					""act_act"" : ""{actName}""
        				}}
        			]
                }}
                ";

            // Queued for the sender loop, so true means the event was queued, not that it was
            // delivered.
            _nlogEventQueue.Add(message);

            return true;
        }
    }
}
