using System.Net.Http.Headers;
using System.Security.Cryptography.X509Certificates;
using NReporter.NET.Logging;

namespace NReporter.NET.Upload;

/// <summary>
/// Uploads files via HTTP PUT to the WNelo storage service
/// </summary>
public class WNeloUploader
{
    private const string DefaultBaseUrl = "https://storage.example/k/wnelo/r";
    private readonly HttpClient _httpClient;

    /// <summary>
    /// An injected client overrides skipCertRevocationCheck entirely.
    /// </summary>
    public WNeloUploader(HttpClient? httpClient = null, bool skipCertRevocationCheck = false)
    {
        _httpClient = httpClient ?? CreateDefaultHttpClient(skipCertRevocationCheck);
    }

    /// <summary>
    /// Creates default HttpClient, optionally skipping revocation check for firewall compatibility.
    /// </summary>
    /// <param name="skipCertRevocationCheck">
    /// When true, allows certificates that cannot verify revocation status
    /// (RevocationStatusUnknown or OfflineRevocation) in addition to success.
    /// Other SSL errors (hostname mismatch, untrusted root, expired) still fail.
    /// </param>
    private static HttpClient CreateDefaultHttpClient(bool skipCertRevocationCheck)
    {
        // Default: full certificate validation including revocation check.
        // Opt-in: firewall environments may block OCSP/CRL, so revocation check
        // fails with X509_V_ERR_UNABLE_TO_GET_CRL. Allowing offline/unknown revocation
        // while enforcing chain, hostname, root, and expiry still protects against MITM.
        if (!skipCertRevocationCheck)
        {
            return new HttpClient();
        }

        var handler = new HttpClientHandler
        {
            CheckCertificateRevocationList = false,
            ServerCertificateCustomValidationCallback = AllowRevocationOffline
        };

        return new HttpClient(handler);
    }

    private static bool AllowRevocationOffline(
        HttpRequestMessage message,
        X509Certificate2? cert,
        X509Chain? chain,
        System.Net.Security.SslPolicyErrors sslPolicyErrors)
    {
        // Connections that pass full validation are accepted without looking at the chain.
        if (sslPolicyErrors == System.Net.Security.SslPolicyErrors.None)
        {
            return true;
        }

        if (chain == null)
        {
            return false;
        }

        // Any name mismatch or missing certificate, alone or combined with chain errors, is
        // rejected here.
        if (sslPolicyErrors != System.Net.Security.SslPolicyErrors.RemoteCertificateChainErrors)
        {
            return false;
        }

        // Accepts only chains whose every status is success or an unverifiable revocation; any
        // other flag, such as an untrusted root or expiry, rejects the connection.
        return chain.ChainStatus.All(s =>
            s.Status is X509ChainStatusFlags.NoError
                     or X509ChainStatusFlags.RevocationStatusUnknown
                     or X509ChainStatusFlags.OfflineRevocation);
    }

    /// <summary>
    /// Upload a file via PUT request
    /// </summary>
    /// <param name="filePath">Path to file to upload</param>
    /// <param name="context">Upload context (app name, version, report type)</param>
    /// <param name="logger">Logger for diagnostics</param>
    /// <returns>Tuple: (success, downloadUrl)</returns>
    public async Task<(bool success, string? downloadUrl)> UploadAsync(
        string filePath,
        UploadContext context,
        ILogger? logger = null)
    {
        try
        {
            if (!File.Exists(filePath))
            {
                if (logger != null) await logger.ErrorAsync("WNeloUploader", $"File not found: {filePath}");
                return (false, null);
            }

            // Build upload URL
            var (uploadUrl, downloadUrl) = BuildUrls(context);

            // Existence check: HEAD request to downloadUrl (5-second timeout)
            var exists = await ExistsAsync(downloadUrl, logger);
            // Only a confirmed hit skips the upload; false and null (unknown) both upload.
            if (exists == true)
            {
                if (logger != null) await logger.InfoAsync("WNeloUploader", $"Already exists, skipping upload: {downloadUrl}");
                // A skipped upload still reports success with the same download URL, so callers
                // cannot tell the two apart.
                return (true, downloadUrl);
            }

            if (logger != null) await logger.InfoAsync("WNeloUploader", $"Uploading to: {uploadUrl}");

            using var fileStream = File.OpenRead(filePath);
            using var content = new StreamContent(fileStream);
            content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");

            // The upload URL requests writeMode=overWrite, so a file already at that path is
            // replaced rather than duplicated.
            using var response = await _httpClient.PutAsync(uploadUrl, content);

            if (response.IsSuccessStatusCode)
            {
                if (logger != null)
                    await logger.InfoAsync("WNeloUploader", "Upload succeeded");
                return (true, downloadUrl);
            }

            if (logger != null)
                await logger.ErrorAsync("WNeloUploader", $"Upload failed: {response.StatusCode}");
            return (false, null);
        }
        catch (Exception ex)
        {
            // Any I/O or HTTP failure is turned into (false, null) instead of being thrown.
            if (logger != null) await logger.ErrorAsync("WNeloUploader", $"Upload exception: {ex.Message}");
            return (false, null);
        }
    }

    // Tri-state semantic: true = exists, false = does not exist, null = unknown (proceed with upload)
    private async Task<bool?> ExistsAsync(string downloadUrl, ILogger? logger)
    {
        try
        {
            using var request = new HttpRequestMessage(HttpMethod.Head, downloadUrl);
            // The 5-second limit covers only this probe; the PUT uses the client's own timeout.
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(5));
            using var response = await _httpClient.SendAsync(request, cts.Token);
            // Any non-2xx answer, including a server error, is read as "does not exist".
            return response.IsSuccessStatusCode;
        }
        catch (Exception ex)
        {
            // Timeout/network error: cannot determine, proceed with upload
            if (logger != null)
                await logger.ErrorAsync("WNeloUploader", $"Existence check failed, proceeding with upload: {ex.Message}");
            return null;
        }
    }

    private (string uploadUrl, string downloadUrl) BuildUrls(UploadContext context)
    {
        var baseUrl = string.IsNullOrWhiteSpace(context.BaseUrl) ? DefaultBaseUrl : context.BaseUrl.TrimEnd('/');
        var appNameLowercase = context.AppName.ToLowerInvariant();

        string resourceName;
        // Local time to the second, e.g. 20240101093000; two reports within the same second get
        // the same name and overwrite each other.
        var timestamp = DateTime.Now.ToString("yyyyMMddHHmmss");
        var reportTypePath = context.ReportType.ToString().ToLowerInvariant();

        resourceName = context.ReportType switch
        {
            ReportType.QAReport => $"{appNameLowercase}_{context.AppVersion}_{timestamp}.zip",
            ReportType.Dump => $"{appNameLowercase}_{context.AppVersion}_{context.FileName}_{context.Offset}_{context.DumpType}.zip",
            ReportType.UserLog => $"{appNameLowercase}_{context.UserId}_{timestamp}.zip",
            _ => $"{appNameLowercase}_{timestamp}.zip"
        };

        // E.g. "mybox/userlog/mybox_alice_20240101093000.zip"; the report type folder is the enum
        // name lowercased.
        var filePath = $"{appNameLowercase}/{reportTypePath}/{resourceName}";

        // The query value is URL-encoded, so names holding '&', '+' or spaces keep their name.
        var uploadUrl = $"{baseUrl}/{filePath}?resourceName={Uri.EscapeDataString(resourceName)}&writeMode=overWrite";
        var downloadUrl = $"{baseUrl}/{filePath}/download.api";

        return (uploadUrl, downloadUrl);
    }
}
