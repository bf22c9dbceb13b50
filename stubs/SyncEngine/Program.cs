// Stand-in for the sync engine (a host program not in this repository): serves the pipe
// NorthwindFilesMain for the app's UI and pushes to the UI's pipe NORTHWIND_FILES_UI; it syncs
// nothing. Start it before the app: dotnet run --project stubs/SyncEngine -- <cloud folder>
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
await server.Start(Engine.PipeName);
return 0;
