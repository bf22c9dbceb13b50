using System.Text.Json;
using CalriRen.NLogger;
using CalriRen.NPipe;
using CommunityToolkit.Mvvm.DependencyInjection;
using Microsoft.Extensions.DependencyInjection;
using StorageService.UICore.Comm;
using StorageService.UICore.Models;
using SyncEngine;

namespace StorageService.Tests.UICore;

/// <summary>
/// The stand-in engine in-process on pipe names of its own, and an NPipeServer in the UI's place
/// that decodes each push with PipeMessageConverter, as PipeMessageHandler does. Ioc.Default can be
/// configured only once per process, so it is done here, with the logger the pipe managers resolve.
/// </summary>
public sealed class EnginePipes : INPipeMessageHandler, IDisposable
{
    private static readonly JsonSerializerOptions Options = new() { Converters = { new PipeMessageConverter() } };
    private readonly string _enginePipe = "engine_" + Guid.NewGuid().ToString("N");
    private readonly string _uiPipe = "ui_" + Guid.NewGuid().ToString("N");
    private readonly NPipeServer _engineServer = new();
    private readonly NPipeServer _uiServer = new();
    private readonly List<PipeMessageModel> _pushes = [];

    public string Cloud { get; } = Directory.CreateTempSubdirectory().FullName;

    public EnginePipes()
    {
        Ioc.Default.ConfigureServices(new ServiceCollection().AddSingleton<ILoggerService, ConsoleLogger>().BuildServiceProvider());
        var engine = new Engine(Cloud, _uiPipe, new ConsoleLogger());
        _engineServer.RegisterMessageHandler(engine);
        _uiServer.RegisterMessageHandler(this);
        _ = _engineServer.Start(_enginePipe);
        _ = _uiServer.Start(_uiPipe);
        engine.Start();
    }

    /// <summary>
    /// A client of the engine's pipe, named as the UI names itself.
    /// </summary>
    public NPipeClient Client() => new(_enginePipe, _uiPipe);

    public byte[] ProcMessage(string message)
    {
        lock (_pushes)
        {
            _pushes.Add(JsonSerializer.Deserialize<PipeMessageModel>(message, Options)!);
        }
        return null!;
    }

    /// <summary>
    /// The first pushed detail of type T that matches; waits up to 10 seconds, then throws.
    /// </summary>
    public async Task<T> Pushed<T>(Func<T, bool> match)
    {
        for (var waited = 0; waited < 10_000; waited += 50)
        {
            lock (_pushes)
            {
                if (_pushes.Select(p => p.Detail).OfType<T>().FirstOrDefault(match) is { } found)
                {
                    return found;
                }
            }
            await Task.Delay(50);
        }
        throw new TimeoutException($"no {typeof(T).Name} was pushed");
    }

    public void Dispose()
    {
        _engineServer.Stop();
        _uiServer.Stop();
        Directory.Delete(Cloud, true);
    }
}

[CollectionDefinition(Name)]
public class EnginePipesCollection : ICollectionFixture<EnginePipes>
{
    public const string Name = "UICore pipes against the stand-in engine";
}
