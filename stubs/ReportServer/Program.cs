// Stand-in for the two servers NReporter.NET talks to: the WNelo upload server (wNeloBaseUrl) and
// the Loki client-log endpoint (lokiBaseUrl). Not the real services; it keeps what it receives in
// a folder on this machine.
// Usage: ReportServer <port> [folder]   (listens on http://127.0.0.1:<port>/, folder defaults to ./reports)
//   HEAD <path>/download.api  200 if <path> is stored, else 404
//   PUT  <path>               stores the body as <folder>/<path>
//   POST <any>                appends the JSON log line to <folder>/loki.log and prints it
using System.Net;

var port = int.Parse(args[0]);
var folder = Path.GetFullPath(args.Length > 1 ? args[1] : "reports");
Directory.CreateDirectory(folder);

var listener = new HttpListener();
listener.Prefixes.Add($"http://127.0.0.1:{port}/");
listener.Start();
Console.WriteLine($"ReportServer listening on http://127.0.0.1:{port}/, storing under {folder}");

while (true)
{
    var context = await listener.GetContextAsync();
    var request = context.Request;
    var relative = Uri.UnescapeDataString(request.Url!.AbsolutePath).Trim('/');
    Console.WriteLine($"{request.HttpMethod} {request.Url}");

    switch (request.HttpMethod)
    {
        case "HEAD":
            var stored = Path.Combine(folder, relative.EndsWith("/download.api") ? relative[..^"/download.api".Length] : relative);
            context.Response.StatusCode = File.Exists(stored) ? 200 : 404;
            break;
        case "PUT":
            var target = Path.Combine(folder, relative);
            Directory.CreateDirectory(Path.GetDirectoryName(target)!);
            using (var file = File.Create(target))
            {
                await request.InputStream.CopyToAsync(file);
            }
            Console.WriteLine($"  stored {target}");
            context.Response.StatusCode = 201;
            break;
        case "POST":
            var line = await new StreamReader(request.InputStream).ReadToEndAsync();
            await File.AppendAllTextAsync(Path.Combine(folder, "loki.log"), line + Environment.NewLine);
            Console.WriteLine($"  {line}");
            context.Response.StatusCode = 204;
            break;
        default:
            context.Response.StatusCode = 405;
            break;
    }
    context.Response.Close();
}
