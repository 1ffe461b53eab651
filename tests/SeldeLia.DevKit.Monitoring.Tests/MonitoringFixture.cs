using System.Diagnostics;
using Example;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using SeldeLia.DevKit.Domain.Entities;
using SeldeLia.DevKit.Domain.ValueObjects;
using Xunit;

namespace SeldeLia.DevKit.Monitoring.Tests;

/// <summary>Starts the MongoDB stand-in (stubs/mongo) on a free port for the tests, and stops it after.</summary>
public sealed class MongoStandIn : IDisposable
{
    private readonly Process _process;

    public MongoStandIn()
    {
        var root = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(root, "stubs", "mongo", "server.js")))
            root = Path.GetDirectoryName(root) ?? throw new InvalidOperationException("stubs/mongo/server.js not found");

        _process = Process.Start(new ProcessStartInfo("node", [Path.Combine(root, "stubs", "mongo", "server.js"), "0"])
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true
        })!;
        var line = _process.StandardOutput.ReadLine()
            ?? throw new InvalidOperationException("The MongoDB stand-in did not start (run the README's install step): " + _process.StandardError.ReadToEnd());
        Port = int.Parse(line[(line.LastIndexOf(':') + 1)..]);
    }

    public int Port { get; }

    /// <summary>
    /// A host built as the example builds it, with the module registered behind the licence check, on its own
    /// database; Kestrel listens on 127.0.0.1 on a free port once the app is started.
    /// </summary>
    public WebApplication BuildApp(Dictionary<string, string> settings = null, Action<WebApplication> beforeModule = null)
    {
        var builder = WebApplication.CreateBuilder();
        builder.WebHost.UseUrls("http://127.0.0.1:0");
        builder.Configuration.AddInMemoryCollection(new Dictionary<string, string>
        {
            ["Monitoring:Service:Name"] = "Tests",
            ["Monitoring:Service:HealthCheckPath"] = "/health",
            ["Monitoring:Logging:MinimumLogLevel"] = "Information",
            ["Monitoring:Logging:Filters:Microsoft"] = "Warning",
            ["Monitoring:Logging:Filters:Hangfire"] = "Warning",
            ["Monitoring:Logging:IncludeFormattedMessage"] = "true",
            ["MongoDb:ConnectionString"] = $"mongodb://127.0.0.1:{Port}",
            ["MongoDb:DatabaseName"] = "Tests" + Guid.NewGuid().ToString("N"),
            ["Application:Default:Url"] = "http://127.0.0.1",
            ["Settings:Monitoring:LogsDaysRetentionLimit"] = "30",
            ["Settings:Monitoring:MetricsDaysRetentionLimit"] = "7",
            ["Users:0:Id"] = "user-1",
            ["Users:0:Email"] = "ada@example.com"
        });
        if (settings != null)
            builder.Configuration.AddInMemoryCollection(settings);

        builder.AddMonitoringHost();
        builder.AddMonitoringModuleServices();

        var app = builder.Build();
        beforeModule?.Invoke(app);
        app.UseMonitoringModule();
        return app;
    }

    public void Dispose() => _process.Kill();
}

/// <summary>A test with the module built behind the licence check, on its own database, and a scope in it.</summary>
public abstract class ModuleScope : IAsyncDisposable
{
    private readonly WebApplication _app;
    private readonly IServiceScope _scope;

    protected ModuleScope(MongoStandIn mongo)
    {
        _app = mongo.BuildApp();
        _scope = _app.Services.CreateScope();
    }

    protected T Get<T>() => _scope.ServiceProvider.GetRequiredService<T>();

    public async ValueTask DisposeAsync()
    {
        _scope.Dispose();
        await _app.DisposeAsync();
    }
}

internal static class Records
{
    /// <summary>Moves an entity's creation time into the past, as if it had been written that long ago.</summary>
    public static T Aged<T>(this T entity, TimeSpan age) where T : Entity
    {
        entity.CreationTime.Shift(age);
        return entity;
    }

    public static void Shift(this Timestamp timestamp, TimeSpan age)
    {
        var time = timestamp.DateTime - age;
        foreach (var (name, value) in new (string, object)[] { ("DateTime", time), ("Year", time.Year), ("Month", time.Month), ("Day", time.Day) })
            typeof(Timestamp).GetProperty(name)!.SetValue(timestamp, value);
    }
}

[CollectionDefinition("Monitoring")]
public class MonitoringCollection : ICollectionFixture<MongoStandIn>
{
}
