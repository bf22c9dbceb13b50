// Stand-in for the sync engine (a host program not in this repository): serves the pipe
// NorthwindFilesMain for the app's UI and pushes to the UI's pipe NORTHWIND_FILES_UI; it syncs
// nothing. Start it before the app: dotnet run --project stubs/SyncEngine -- <cloud folder>
// Lines typed at its console are pushed to the UI as they are (README).
using System.Text.Json;
using System.Text.Json.Nodes;
using CalriRen.NPipe;
using SyncEngine;

if (args.Length != 1 || !Directory.Exists(args[0]))
{
    Console.Error.WriteLine("usage: SyncEngine <cloud folder>   (an existing local folder standing in for the cloud drive)");
    return 1;
}

var logger = new ConsoleLogger();
var engine = new Engine(args[0], Engine.UiPipeName, logger);
var server = new NPipeServer();
server.SetLogger(logger);
server.RegisterMessageHandler(engine);
logger.Information($"Stand-in sync engine: serving {Engine.PipeName}, cloud folder {Path.GetFullPath(args[0])}");
engine.Start();
// Each line typed here is pushed to the UI: an action, optionally a space and its detail as JSON.
_ = Task.Run(() =>
{
    while (Console.ReadLine() is { } line)
    {
        var parts = line.Trim().Split(' ', 2);
        if (parts[0] == "") continue;
        try
        {
            engine.Push(parts[0], parts.Length > 1 ? JsonNode.Parse(parts[1]) : null);
        }
        catch (JsonException e)
        {
            logger.Error($"Not sent, the detail is not JSON: {e.Message}");
        }
    }
});
await server.Start(Engine.PipeName);
return 0;
