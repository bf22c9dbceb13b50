using System.Text;
using NReporter.NET;

namespace StorageService.Tests.NReporter;

public class ProgramTests
{
    internal static string Payload(string json) => Convert.ToBase64String(Encoding.UTF8.GetBytes(json));

    [Fact]
    public async Task Main_rejects_a_bad_payload_with_1_and_an_unknown_app_with_2()
    {
        Assert.Equal(1, await Program.Main([]));
        Assert.Equal(1, await Program.Main(["--payload"]));
        Assert.Equal(1, await Program.Main(["--payload", "not base64!"]));
        Assert.Equal(1, await Program.Main(["--payload", Payload("{ not json")]));
        Assert.Equal(2, await Program.Main(["--payload", Payload("""{"command":"dump","app":"nosuchapp"}""")]));
    }
}
