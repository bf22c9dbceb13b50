/*
 * Checks the JSON body that NeloLogger and LokiLogger each post to the URL they are given, using
 * RecordingServer to catch it.
 */
using System.Text.Json.Nodes;
using NReporter.NET.Logging;

namespace StorageService.Tests.NReporter;

public class LoggerTests
{
    [Fact]
    public async Task NeloLogger_posts_its_json_body_to_the_url_it_is_given()
    {
        using var server = new RecordingServer();
        var logger = new NeloLogger("token", "1.2.3", server.Url + "nelo").SetDeviceId("pc").SetUserId("alice").AddAttribute("app", "DalsaNix");

        Assert.True(await logger.ErrorAsync("Dump", "failed"));
        // Comparing parsed JSON makes spacing irrelevant. The AddAttribute value sits at the top
        // level beside the fixed fields.
        Assert.True(JsonNode.DeepEquals(
            JsonNode.Parse("""{"txtToken":"token","projectVersion":"1.2.3","body":"failed","logLevel":"ERROR","tag":"Dump","DeviceID":"pc","UserID":"alice","app":"DalsaNix"}"""),
            JsonNode.Parse(server.Posts("nelo").Single())));
    }

    [Fact]
    public async Task LokiLogger_posts_its_json_body_to_the_url_it_is_given()
    {
        using var server = new RecordingServer();
        var logger = new LokiLogger(server.Url + "loki").SetDeviceId("pc").SetUserId("alice").AddAttribute("app", "DalsaNix(KOR)");

        Assert.True(await logger.WarningAsync("Dump", "slow"));
        // Unlike NeloLogger, attributes go under "data" and the level is lower-case "warning".
        // tenantId and label are filled in without the test setting them.
        Assert.True(JsonNode.DeepEquals(
            JsonNode.Parse("""{"tenantId":"<LOKI_TENANT_ID>","label":"nreporter","message":"slow","level":"warning","tag":"Dump","deviceId":"pc","userId":"alice","data":{"app":"DalsaNix(KOR)"}}"""),
            JsonNode.Parse(server.Posts("loki").Single())));
    }
}
