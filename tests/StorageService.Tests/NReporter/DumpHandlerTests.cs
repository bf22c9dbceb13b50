/*
 * Runs DumpHandler directly against a temporary LocalApplicationData folder and a RecordingServer.
 * Each test breaks one part of an otherwise valid dump payload or Dump folder, then checks the
 * exit code and the requests that reached the server. Exit code 1 marks a refusal and 0 a finished
 * upload.
 */
using System.Net;
using NReporter.NET.Commands;
using NReporter.NET.Logging;
using NReporter.NET.Models;

namespace StorageService.Tests.NReporter;

/// <summary>
/// Each case starts from a valid dump and a working upload server, so only the broken part can
/// stop the upload.
/// </summary>
[Collection(LocalAppDataCollection.Name)]
public sealed class DumpHandlerTests : IDisposable
{
    private readonly LocalAppData _appData = new();
    private readonly RecordingServer _server = new();

    /// <summary>
    /// A payload that passes every check. WNeloBaseUrl points uploads at the recording server.
    /// </summary>
    private ReportPayload Dump() => new()
    {
        Command = "dump", App = "dalsanix_kor", FileName = "works.exe", Offset = "0x1234", DumpType = "dmp",
        WNeloBaseUrl = _server.Url + "wnelo"
    };

    private static Task<int> Run(ReportPayload payload) =>
        DumpHandler.ExecuteAsync(payload, AppConfig.Create("dalsanix_kor"), new NullLogger());

    /// <summary>
    /// Files go under DalsaNix(KOR)/Dump, the folder the handler reads for this app.
    /// </summary>
    private void WriteDump(string name, string content) =>
        _appData.Write($"DalsaNix(KOR)/Dump/{name}", System.Text.Encoding.ASCII.GetBytes(content));

    [Fact]
    public async Task Dump_without_fileName_or_offset_returns_1()
    {
        WriteDump("crash.dmp", "MDMP....");

        var noFileName = Dump();
        noFileName.FileName = null;
        var noOffset = Dump();
        noOffset.Offset = "";

        // Both refusals come before any request, so the server stays empty.
        Assert.Equal(1, await Run(noFileName));
        Assert.Equal(1, await Run(noOffset));
        Assert.Empty(_server.Requests);
    }

    [Fact]
    public async Task Dump_without_a_Dump_folder_or_a_dmp_file_returns_1()
    {
        // Nothing has been written yet, so the Dump folder itself is missing.
        Assert.Equal(1, await Run(Dump()));

        WriteDump("crash.txt", "MDMP....");
        Assert.Equal(1, await Run(Dump()));
        Assert.Empty(_server.Requests);
    }

    [Fact]
    public async Task Dump_with_a_file_not_starting_with_MDMP_returns_1()
    {
        WriteDump("crash.dmp", "MDMP....");
        // A subfolder file with the wrong header fails the run even though crash.dmp is valid, so
        // .dmp files in subfolders are checked too.
        WriteDump("old/broken.dmp", "PMDM....");

        Assert.Equal(1, await Run(Dump()));
        Assert.Empty(_server.Requests);
    }

    [Fact]
    public async Task Dump_refused_by_the_upload_server_returns_1_and_leaves_no_temp_files()
    {
        WriteDump("crash.dmp", "MDMP....");
        _server.PutStatus = HttpStatusCode.Forbidden;

        Assert.Equal(1, await Run(Dump()));
        Assert.Contains(_server.Requests, r => r.Method == "PUT");
        // Only the app folder is left in the app-data root, so nothing made for the failed upload
        // remains there.
        Assert.Equal([Path.Combine(_appData.Path, "DalsaNix(KOR)")], Directory.GetFileSystemEntries(_appData.Path));
    }

    [Fact]
    public async Task Dump_of_an_exe_whose_name_holds_query_characters_is_put_under_its_own_resourceName()
    {
        WriteDump("crash.dmp", "MDMP....");
        var payload = Dump();
        payload.FileName = "R&D Tools+.exe";

        Assert.Equal(0, await Run(payload));
        var put = new Uri(_server.Requests.Single(r => r.Method == "PUT").Url);
        // Parsing the query decodes it, so the &, + and space come back intact only if the handler
        // escaped them. 0.0.0 is the version in the name.
        Assert.Equal("dalsanix_kor_0.0.0_R&D Tools+.exe_0x1234_dmp.zip", System.Web.HttpUtility.ParseQueryString(put.Query)["resourceName"]);
    }

    public void Dispose()
    {
        _server.Dispose();
        _appData.Dispose();
    }
}
