using System.Text.Json;
using NReporter.NET.Models;
using NReporter.NET.Logging;
using NReporter.NET.Security;

namespace NReporter.NET;

/// <summary>
/// Entry point for NReporter - receives all info via JSON Base64 argument
/// </summary>
public class Program
{
    /// <summary>
    /// Only property-name case is relaxed; the payload must still be standard Base64 of UTF-8 JSON.
    /// </summary>
    private static readonly JsonSerializerOptions s_jsonOptions = new()
    {
        PropertyNameCaseInsensitive = true
    };

    /// <summary>
    /// Exit codes: 1 bad payload, 2 unknown app, 3 no logger, 4 parent check failed, 5 unknown
    /// command; otherwise the handler's own code.
    /// </summary>
    public static async Task<int> Main(string[] args)
    {
        // Parse JSON Base64 payload
        var payload = ParseArguments(args);
        // No logger exists yet at this point, so these early failures go nowhere but the exit
        // code.
        if (payload == null)
        {

            return 1; // error: missing or invalid argument
        }

        // Create app config from payload
        var appConfig = AppConfig.Create(payload.App);

        // An unrecognized app name yields Type Unknown with an empty name, which fails this check.
        if (!appConfig.IsValid)
        {

            return 2; // invalid app
        }

        // Load version from registry
        appConfig.LoadVersionFromRegistry();

        // Create logger with context from payload
        var logger = CreateLogger(payload, appConfig);
        // Only possible for an app with neither the KOR type nor a Nelo token; the message goes to
        // stderr because there is nothing to log to.
        if (logger == null)
        {
            await Console.Error.WriteLineAsync($"[NReporter] No logger configured for app: {payload.App}");
            return 3; // no logger configured
        }

        // Verify parent process is genuine Works Desktop
        // Skip verification for dump command
        if (payload.Command.ToLowerInvariant() != "dump" && !ProcessVerification.VerifyParentProcess())
        {
            // The dump command bypasses this check, so it must stay valid when launched by an
            // unsigned or unknown parent.
            await logger.ErrorAsync("Main", "Parent process verification failed");
            return 4;
        }

        // Command matching here is case-insensitive, the same as the dump exemption above.
        return await ExecuteCommand(payload, appConfig, logger);
    }

    // Factory method for centralized logger creation
    private static ILogger? CreateLogger(ReportPayload payload, AppConfig config)
    {
        // Missing IDs fall back to this machine and the current OS user, so every entry carries
        // both.
        var deviceId = payload.DeviceId ?? Environment.MachineName;
        var userId = payload.UserId ?? Environment.UserName;

        // DalsaNix_KOR uses LokiLogger
        if (config.Type == AppType.DalsaNix_KOR)
        {
            // A null LokiBaseUrl makes LokiLogger use its built-in endpoint.
            return new LokiLogger(payload.LokiBaseUrl)
                .SetDeviceId(deviceId)
                .SetUserId(userId)
                .AddAttribute("app", config.ApplicationName);
        }

        // Other apps use NeloLogger
        if (config.NeloTxtToken != null)
        {
            // The version passed here has already been read from the registry, because Main loads
            // it before calling this.
            return new NeloLogger(config.NeloTxtToken, config.AppVersion, config.NeloBaseUrl)
                .SetDeviceId(deviceId)
                .SetUserId(userId)
                .AddAttribute("app", config.ApplicationName);
        }

        // Main turns this into exit code 3.
        return null;
    }

    private static ReportPayload? ParseArguments(string[] args)
    {
        string? base64Payload = null;

        // Find --payload argument
        for (int i = 0; i < args.Length; i++)
        {
            // Only the first "--payload" counts, and a trailing "--payload" with no value is
            // treated as absent.
            if (args[i] == "--payload" && i + 1 < args.Length)
            {
                base64Payload = args[i + 1];
                break;
            }
        }

        if (string.IsNullOrEmpty(base64Payload))
        {

            return null;
        }

        // Decode Base64 and parse JSON payload
        try
        {
            // Invalid Base64, invalid JSON and a JSON null all end as a null result, which Main
            // maps to exit code 1.
            var jsonBytes = Convert.FromBase64String(base64Payload);
            var jsonPayload = System.Text.Encoding.UTF8.GetString(jsonBytes);
            return JsonSerializer.Deserialize<ReportPayload>(jsonPayload, s_jsonOptions);
        }
        catch
        {
            return null;
        }
    }

    private static async Task<int> ExecuteCommand(
        ReportPayload payload,
        AppConfig config,
        ILogger logger)
    {
        return payload.Command.ToLowerInvariant() switch
        {
            "dump" => await Commands.DumpHandler.ExecuteAsync(payload, config, logger),
            "userlog" => await Commands.UserLogHandler.ExecuteAsync(payload, config, logger),
            "qareport" => await Commands.QAReportHandler.ExecuteAsync(payload, config, logger),
            _ => await InvalidCommand(payload.Command, logger)
        };
    }

    private static async Task<int> InvalidCommand(string command, ILogger logger)
    {
        // The command text is echoed as given, before lowercasing, which helps diagnose case or
        // spelling mistakes.
        await logger.ErrorAsync("Main", $"Unknown command: {command}. Supported: dump, userlog, qareport");
        return 5;
    }
}
