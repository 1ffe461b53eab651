/*
 * Wires OpenTelemetry into the web host. It binds the Monitoring configuration section and tags
 * telemetry with the configured service name. It then adds metric instrumentation that feeds a
 * MongoDB exporter and replaces the logging pipeline with OpenTelemetry processors.
 * AddOpenTelemetry is the entry point: it reads the settings once and passes them to the two
 * private helpers.
 */
using SeldeLia.DevKit.Monitoring.Exporters;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using OpenTelemetry;
using OpenTelemetry.Logs;
using OpenTelemetry.Metrics;
using OpenTelemetry.Resources;
using OpenTelemetry.Instrumentation.AspNetCore;
using OpenTelemetry.Instrumentation.Http;
using OpenTelemetry.Instrumentation.Runtime;

namespace SeldeLia.DevKit.Monitoring.Infrastructure;

internal static class OpenTelemetryConfiguration
{
    public static void AddOpenTelemetry(this WebApplicationBuilder builder)
    {
        // Get returns null when the Monitoring section is absent. The ! only silences the warning,
        // so a missing section fails with a NullReferenceException in the resource lambda or in
        // logging setup.
        var monitoringSettings = builder.Configuration.GetSection("Monitoring").Get<MonitoringSettings>()!;

        builder.Services
            .AddOpenTelemetry()
            .ConfigureResource(resource => resource.AddService(monitoringSettings.Service.Name))
            .WithMetric();
          
        builder.AddOpenTelemetryLogging(monitoringSettings);
    }

    private static OpenTelemetryBuilder WithMetric(this OpenTelemetryBuilder builder)
    {
        builder.Services.AddScoped<MongoMetricExporter>();

        // A separate provider is built here just to obtain one exporter instance. That instance
        // comes from this temporary container, not the application's final one, and it is the
        // exporter the periodic reader pushes metrics to.
        var serviceProvider = builder.Services.BuildServiceProvider();

        var exporter = serviceProvider.GetRequiredService<MongoMetricExporter>();

        return builder.WithMetrics(meterProviderBuilder =>
        {
            meterProviderBuilder.AddHttpClientInstrumentation();
            meterProviderBuilder.AddAspNetCoreInstrumentation();
            meterProviderBuilder.AddRuntimeInstrumentation();
            meterProviderBuilder.AddReader(new PeriodicExportingMetricReader(exporter));
        });
    }
    private static void AddOpenTelemetryLogging(this WebApplicationBuilder builder, MonitoringSettings settings)
    {
        // Clearing first removes the host's default logging providers, so only providers added
        // after this point receive log records.
        builder.Logging.ClearProviders();
        builder.Logging.SetMinimumLevel(settings.Logging.MinimumLogLevel);

        // Each entry maps a category name to a minimum level, overriding the global minimum for
        // that category.
        foreach (var (name, level) in settings.Logging.Filters)
        {
            builder.Logging.AddFilter(name, level);
        }

        builder.Services.AddSingleton<ConsoleLogExporter>();
        builder.Services.AddScoped<MongoLogExporter>();

        // Two more temporary providers are built, one per resolution. ConsoleLogExporter is a
        // singleton only inside its own provider, so this instance is not the one the application
        // container would hand out.
        var exporter = builder.Services.BuildServiceProvider().GetRequiredService<MongoLogExporter>();

        var customLogFormatter = builder.Services.BuildServiceProvider().GetRequiredService<ConsoleLogExporter>();

        builder.Logging.AddOpenTelemetry(options =>
        {
            // Processors run in the order they are added, so each record reaches the MongoDB
            // exporter first and then the console processor. SimpleLogRecordExportProcessor
            // exports each record synchronously as it is emitted.
            options.AddProcessor(new SimpleLogRecordExportProcessor(exporter));

            options.AddProcessor(customLogFormatter);

            options.IncludeFormattedMessage = settings.Logging.IncludeFormattedMessage;
            options.ParseStateValues = settings.Logging.ParseStateValues;
            options.IncludeScopes = settings.Logging.IncludeScopes;
        });
    }
}
