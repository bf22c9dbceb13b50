/*
 * Keeps shared key/value attributes in a thread-safe dictionary. As a Serilog enricher, it copies
 * each attribute onto every log event that does not already have a property with that name.
 */
using System.Collections.Concurrent;
using Serilog.Core;
using Serilog.Events;

namespace CalriRen.NLogger;

public class AppLogContext : ILogEventEnricher
{
    private readonly ConcurrentDictionary<string, string> _attributes = new();

    /// <summary>
    /// A null value removes the key, so later events no longer receive it. Any other value replaces
    /// the earlier one under the same key.
    /// </summary>
    public void Set(string key, string value)
    {
        if (value is null)
            _attributes.TryRemove(key, out _);
        else
            _attributes[key] = value;
    }

    public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
    {
        // AddPropertyIfAbsent lets a property already on the event win over an attribute with the
        // same key.
        foreach (var (key, value) in _attributes)
            logEvent.AddPropertyIfAbsent(propertyFactory.CreateProperty(key, value));
    }
}
