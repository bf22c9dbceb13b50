using System.IO.Compression;
using System.Net;
using System.Net.Sockets;

namespace StorageService.Tests.NReporter;

/// <summary>
/// Tests that set XDG_DATA_HOME (LocalApplicationData on Linux) run one at a time, apart from the rest.
/// </summary>
[CollectionDefinition(Name, DisableParallelization = true)]
public class LocalAppDataCollection
{
    public const string Name = "LocalAppData";
}

/// <summary>
/// A folder this test creates and points LocalApplicationData at; deleted and reset on dispose.
/// </summary>
internal sealed class LocalAppData : IDisposable
{
    private readonly string? _previous = Environment.GetEnvironmentVariable("XDG_DATA_HOME");

    public string Path { get; } = Directory.CreateTempSubdirectory("nreporter-").FullName;

    public LocalAppData() => Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path);

    /// <summary>Writes a file under the folder, creating its parent folders.</summary>
    public void Write(string relativePath, byte[] content)
    {
        var file = System.IO.Path.Combine(Path, relativePath);
        Directory.CreateDirectory(System.IO.Path.GetDirectoryName(file)!);
        File.WriteAllBytes(file, content);
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", _previous);
        Directory.Delete(Path, recursive: true);
    }
}

/// <summary>
/// Upload server and log endpoint on 127.0.0.1 inside the test: records every request and answers
/// HEAD with 404, PUT with PutStatus and POST with 204.
/// </summary>
internal sealed class RecordingServer : IDisposable
{
    private readonly HttpListener _listener = new();
    private readonly List<(string Method, string Url, byte[] Body)> _requests = [];

    public string Url { get; }
    public HttpStatusCode PutStatus { get; set; } = HttpStatusCode.Created;

    public RecordingServer()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        Url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
        probe.Stop();
        _listener.Prefixes.Add(Url);
        _listener.Start();
        _ = Task.Run(ServeAsync);
    }

    public List<(string Method, string Url, byte[] Body)> Requests
    {
        get { lock (_requests) return [.. _requests]; }
    }

    /// <summary>The bodies posted to one path, as text.</summary>
    public List<string> Posts(string path) =>
        Requests.Where(r => r.Method == "POST" && r.Url == Url + path).Select(r => System.Text.Encoding.UTF8.GetString(r.Body)).ToList();

    /// <summary>The entry names of the one zip that was PUT.</summary>
    public List<string> UploadedZipEntries()
    {
        using var zip = new ZipArchive(new MemoryStream(Requests.Single(r => r.Method == "PUT").Body));
        return zip.Entries.Select(e => e.FullName).ToList();
    }

    private async Task ServeAsync()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try { context = await _listener.GetContextAsync(); }
            catch { return; }
            var body = new MemoryStream();
            await context.Request.InputStream.CopyToAsync(body);
            lock (_requests) _requests.Add((context.Request.HttpMethod, context.Request.Url!.ToString(), body.ToArray()));
            context.Response.StatusCode = context.Request.HttpMethod switch
            {
                "HEAD" => 404,
                "PUT" => (int)PutStatus,
                _ => 204
            };
            context.Response.Close();
        }
    }

    public void Dispose() => _listener.Close();
}
