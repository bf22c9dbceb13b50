/*
 * Runs UserLogHandler and QAReportHandler against a RecordingServer, with one file in each of the
 * Logs, Accounts, Dump and Migration folders. Each test reads the uploaded zip to see which
 * folders the command takes.
 */
using NReporter.NET.Commands;
using NReporter.NET.Logging;
using NReporter.NET.Models;

namespace StorageService.Tests.NReporter;

/// <summary>
/// userlog and qareport, called as Program calls them once the parent-process check has passed.
/// </summary>
[Collection(LocalAppDataCollection.Name)]
public sealed class LogCommandTests : IDisposable
{
    private static readonly AppConfig s_kor = AppConfig.Create("dalsanix_kor");
    private readonly LocalAppData _appData = new();
    private readonly RecordingServer _server = new();

    public LogCommandTests()
    {
        // There is one file per folder, so a folder shows up in the zip only if the command
        // includes it.
        foreach (var folder in new[] { "Logs", "Accounts", "Dump", "Migration" })
        {
            _appData.Write($"DalsaNix(KOR)/{folder}/file.txt", "x"u8.ToArray());
        }
    }

    /// <summary>
    /// The first path segment of each entry is the folder it came from. Duplicates are removed and
    /// the names sorted so they can be compared with a fixed list.
    /// </summary>
    private List<string> UploadedFolders() =>
        _server.UploadedZipEntries().Select(e => e.Split('/')[0]).Distinct().Order().ToList();

    [Fact]
    public async Task UserLog_uploads_the_Logs_and_Accounts_folders_under_the_user_id()
    {
        var payload = new ReportPayload { Command = "userlog", App = "dalsanix_kor", UserId = "alice", WNeloBaseUrl = _server.Url + "wnelo" };

        Assert.Equal(0, await UserLogHandler.ExecuteAsync(payload, s_kor, new NullLogger()));
        // The PUT goes under the userlog path, and its file name starts with the app and the user
        // id.
        Assert.StartsWith($"{_server.Url}wnelo/dalsanix_kor/userlog/dalsanix_kor_alice_", _server.Requests.Single(r => r.Method == "PUT").Url);
        // Dump and Migration are left out of userlog.
        Assert.Equal(["Accounts", "Logs"], UploadedFolders());
    }

    [Fact]
    public async Task UserLog_without_userId_returns_1()
    {
        var payload = new ReportPayload { Command = "userlog", App = "dalsanix_kor", WNeloBaseUrl = _server.Url + "wnelo" };

        // The handler refuses before sending any request.
        Assert.Equal(1, await UserLogHandler.ExecuteAsync(payload, s_kor, new NullLogger()));
        Assert.Empty(_server.Requests);
    }

    [Fact]
    public async Task QAReport_uploads_the_Logs_Accounts_Dump_and_Migration_folders()
    {
        var payload = new ReportPayload { Command = "qareport", App = "dalsanix_kor", WNeloBaseUrl = _server.Url + "wnelo" };

        Assert.Equal(0, await QAReportHandler.ExecuteAsync(payload, s_kor, new NullLogger()));
        // qareport puts the app and version 0.0.0 in its file name instead of a user id.
        Assert.StartsWith($"{_server.Url}wnelo/dalsanix_kor/qareport/dalsanix_kor_0.0.0_", _server.Requests.Single(r => r.Method == "PUT").Url);
        Assert.Equal(["Accounts", "Dump", "Logs", "Migration"], UploadedFolders());
    }

    public void Dispose()
    {
        _server.Dispose();
        _appData.Dispose();
    }
}
