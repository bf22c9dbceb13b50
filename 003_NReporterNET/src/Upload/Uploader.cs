/*
 * Uploads a report file to a report server and parses its JSON reply. Dump reports go as a
 * multipart form, holding a session ID, a JSON ARGUMENTS part and the file bytes, to the upload
 * API. Every other type posts the file's text as a JSON body to the insert API. In both cases a
 * non-empty ctx.BaseUrl replaces the built-in base URL, whose {0} is filled with the app name.
 * Success requires the reply's Code to be "000", and the uploaded file is deleted afterwards
 * whatever the outcome.
 */
using NReporter.NET.Helpers;
using NReporter.NET.Logging;
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace NReporter.NET.Upload
{
    /// <summary>
    /// Api 타입
    /// </summary>
    public enum ReportType
    {
        /// <summary>
        /// Only Dump changes the shape of the request; QAReport and UserLog share the JSON-body
        /// path.
        /// </summary>
        QAReport,
        Dump,
        UserLog
    }

    /// <summary>
    /// WNelo 서버 업로더
    /// </summary>
    public class Uploader
    {
        #region [UPLOAD INFOS]
        /// <summary>
        /// Base URL templates whose {0} is filled with ctx.AppName by string.Format.
        /// </summary>
        private const string WNeloBaseReportUrl = "https://report.example/{0}/rest/report";
        private const string WNeloBaseDumpSecureUrl = "https://dump.example/{0}/rest/report";
        private const string WNeloBaseDumpUrl = "http://dump.example/{0}/rest/report";

        /// <summary>
        /// Path segments appended to the chosen base URL after a single slash.
        /// </summary>
        private const string ApiQAReport = "insert?offset=4";
        private const string ApiDump = "upload";
        #endregion

        #region [AUTH TOKENS]
        private const string SessionID = "YOUR_SESSION_ID";
        private const string SessionIDDump = "YOUR_SESSION_ID";
        #endregion

        private readonly HttpClient _httpClient;
        private readonly string _baseReportUrl;
        private readonly string _baseDumpUrl;
        private readonly bool _uploadSecure;

        /// <summary>
        /// Uploader 생성
        /// </summary>
        /// <param name="httpClient">HttpClient (null이면 생성)</param>
        /// <param name="uploadSecure">보안 업로드 (HTTPS)</param>
        /// <param name="dumpBaseUrl">Dump 업로드 Base URL (권장: Dump 파일 호스팅 서버)</param>
        public Uploader(HttpClient? httpClient = null, bool uploadSecure = true, string? dumpBaseUrl = null)
        {
            _httpClient = httpClient ?? new HttpClient();
            _uploadSecure = uploadSecure;
            _baseReportUrl = WNeloBaseReportUrl;
            // An explicit dumpBaseUrl wins over the uploadSecure choice, while the report base URL
            // is always the fixed template.
            _baseDumpUrl = dumpBaseUrl ?? (uploadSecure ? WNeloBaseDumpSecureUrl : WNeloBaseDumpUrl);
        }

        /// <summary>
        /// 파일 업로드
        /// </summary>
        /// <param name="filePath">파일 경로</param>
        /// <param name="ctx">업로드 정보</param>
        /// <param name="logger">로거</param>
        /// <returns>성공 및 다운로드 URL (실패 시 에러 메시지)</returns>
        public async Task<(bool Success, string DownloadUrl)> UploadAsync(string filePath, UploadContext ctx, ILogger logger)
        {
            try
            {
                HttpRequestMessage request;
                string fileName = Path.GetFileName(filePath);

                if (ctx.ReportType == ReportType.Dump)
                {
                    string baseUrl;

                    if (!string.IsNullOrEmpty(ctx.BaseUrl))
                    {
                        // Trailing slashes are trimmed so the join adds exactly one slash, e.g. a
                        // base ending in "x/" gives "x/upload".
                        baseUrl = ctx.BaseUrl.TrimEnd('/');
                    }
                    else
                    {
                        baseUrl = string.Format(_baseDumpUrl, ctx.AppName);
                    }

                    var url = $"{baseUrl}/{ApiDump}";

                    // The ARGUMENTS JSON is built by interpolation. Its feedback value joins file
                    // name, offset and dump type with '@', e.g. a.zip, 10 and 2 give "a.zip@10@2".
                    var arguments = $@"{{
  ""appname"": ""{ctx.AppName}"",
  ""version"": ""{ctx.AppVersion}"",
  ""feedback"": ""{fileName}@{ctx.Offset}@{ctx.DumpType}""
}}";

                    var multipartContent = new MultipartFormDataContent();
                    multipartContent.Add(new StringContent(SessionIDDump), "SessionID");

                    var stringContent = new StringContent(arguments);
                    stringContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("text/json");
                    multipartContent.Add(stringContent, "ARGUMENTS");

                    // The whole file is read into memory and sent as the "file" part under its own
                    // file name.
                    var binaryContent = new ByteArrayContent(File.ReadAllBytes(filePath));
                    binaryContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/gzip");
                    binaryContent.Headers.Add("Content-Transfer-Encoding", "binary");
                    multipartContent.Add(binaryContent, "file", fileName);

                    request = new HttpRequestMessage(HttpMethod.Post, url)
                    {
                        Content = multipartContent
                    };
                }
                else
                {
                    string baseUrl;

                    if (!string.IsNullOrEmpty(ctx.BaseUrl))
                    {
                        baseUrl = ctx.BaseUrl.TrimEnd('/');
                    }
                    else
                    {
                        baseUrl = string.Format(_baseReportUrl, ctx.AppName);
                    }

                    var url = $"{baseUrl}/{ApiQAReport}";

                    // Non-dump reports read the file's contents as text and send them as an
                    // application/json body.
                    request = new HttpRequestMessage(HttpMethod.Post, url)
                    {
                        Content = new StringContent(File.ReadAllText(filePath), Encoding.UTF8, "application/json")
                    };
                }

                // The HTTP status is not checked on its own; the body decides the result, and a
                // body that isn't JSON makes Deserialize throw, which the catch turns into (false,
                // "").
                var httpResponse = await _httpClient.SendAsync(request);
                var responseText = await httpResponse.Content.ReadAsStringAsync();
                // The default System.Text.Json matching is case-sensitive, so the reply must use
                // the exact names Code, Message and FileUrl; a literal null reply gives a null
                // result.
                var response = JsonSerializer.Deserialize<WNeloApiResponse>(responseText);

                if (response == null)
                {
                    await logger.ErrorAsync("Uploader", $"Failed to parse response: {responseText}");
                    return (false, "");
                }

                // A missing Code never equals "000", so it counts as failure.
                bool isSuccess = response.Code == "000";
                string codeAndMessage = $"{response.Code}: {response.Message}";
                string downloadUrl = response.FileUrl ?? "";

                if (isSuccess)
                {
                    await logger.InfoAsync("Uploader", $"Response {fileName}({codeAndMessage}) / URL : {downloadUrl}");
                }
                else
                {
                    await logger.ErrorAsync("Uploader", $"Response {fileName}({codeAndMessage})");
                }

                // On failure the URL is usually empty, but a FileUrl present in a non-success
                // reply is still returned.
                return (isSuccess, downloadUrl);
            }
            catch (Exception ex)
            {
                await logger.ErrorAsync("Uploader", $"Exception: {ex.Message}");
                return (false, "");
            }
            finally
            {
                // The file is deleted even when the upload fails or throws, so the same path
                // cannot be retried; a later delete of it finds nothing and returns true.
                await FileHelper.DeleteAsync(filePath, logger);
            }
        }
    }

    /// <summary>
    /// WNelo API 응답
    /// </summary>
    public class WNeloApiResponse
    {
        /// <summary>
        /// Bound from the server's JSON reply; each property stays null when its field is absent.
        /// </summary>
        public string? Code { get; set; }
        public string? Message { get; set; }
        public string? FileUrl { get; set; }
    }
}
