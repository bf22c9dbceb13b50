/*
 * Drives Program.Main with a --payload argument holding base64 JSON. It checks the exit codes for
 * bad input, an unknown app and a userlog from an unverified parent, and follows a full dump run
 * through the requests it sends.
 */
using System.Text;
using NReporter.NET;

namespace StorageService.Tests.NReporter;

[Collection(LocalAppDataCollection.Name)]
public class ProgramTests
{
    /// <summary>
    /// Main expects the payload JSON as base64 of its UTF-8 bytes.
    /// </summary>
    internal static string Payload(string json) => Convert.ToBase64String(Encoding.UTF8.GetBytes(json));

    [Fact]
    public async Task Main_rejects_a_bad_payload_with_1_and_an_unknown_app_with_2()
    {
        // No arguments, a missing value, text that is not base64, and base64 that is not JSON all
        // give 1. Valid JSON naming an unknown app gives 2.
        Assert.Equal(1, await Program.Main([]));
        Assert.Equal(1, await Program.Main(["--payload"]));
        Assert.Equal(1, await Program.Main(["--payload", "not base64!"]));
        Assert.Equal(1, await Program.Main(["--payload", Payload("{ not json")]));
        Assert.Equal(2, await Program.Main(["--payload", Payload("""{"command":"dump","app":"nosuchapp"}""")]));
    }

    [Fact]
    public async Task Main_dump_zips_the_Dump_folder_uploads_it_logs_each_step_and_cleans_up()
    {
        using var appData = new LocalAppData();
        using var server = new RecordingServer();
        appData.Write("DalsaNix(KOR)/Dump/crash.dmp", "MDMP\0\0\0\0"u8.ToArray());

        var exit = await Program.Main(["--payload", Payload($$"""
            {"command":"dump","app":"dalsanix_kor","fileName":"works.exe","offset":"0x1234","dumpType":"dmp",
             "wNeloBaseUrl":"{{server.Url}}wnelo","lokiBaseUrl":"{{server.Url}}loki"}
            """)]);

        Assert.Equal(0, exit);
        var file = $"{server.Url}wnelo/dalsanix_kor/dump/dalsanix_kor_0.0.0_works.exe_0x1234_dmp.zip";
        // The HEAD to download.api comes first and the server answers it with 404. The PUT then
        // writes with writeMode=overWrite. POSTs are the log posts and are filtered out here.
        Assert.Equal(
            [("HEAD", file + "/download.api"), ("PUT", file + "?resourceName=dalsanix_kor_0.0.0_works.exe_0x1234_dmp.zip&writeMode=overWrite")],
            server.Requests.Where(r => r.Method != "POST").Select(r => (r.Method, r.Url)));
        Assert.Equal(["Dump/crash.dmp"], server.UploadedZipEntries());
        var logs = server.Posts("loki");
        // Each step of the dump is logged to the lokiBaseUrl endpoint.
        foreach (var step in new[] { "Step 1: Copy completed", "Step 2: Compress completed", "Step 3: Upload completed" })
        {
            Assert.Contains(logs, line => line.Contains(step));
        }
        // After the run, only the app folder is left in the app-data root.
        Assert.Equal([Path.Combine(appData.Path, "DalsaNix(KOR)")], Directory.GetFileSystemEntries(appData.Path));
    }

    [Fact]
    public async Task Main_ends_userlog_from_an_unverified_parent_at_4_before_any_upload()
    {
        using var appData = new LocalAppData();
        using var server = new RecordingServer();
        appData.Write("DalsaNix(KOR)/Logs/app.log", "log"u8.ToArray());

        var exit = await Program.Main(["--payload", Payload($$"""
            {"command":"userlog","app":"dalsanix_kor","userId":"alice","wNeloBaseUrl":"{{server.Url}}wnelo","lokiBaseUrl":"{{server.Url}}loki"}
            """)]);

        // The test runner is not a verified parent, so userlog ends at 4 and nothing is PUT.
        Assert.Equal(4, exit);
        Assert.DoesNotContain(server.Requests, r => r.Method == "PUT");
    }
}
