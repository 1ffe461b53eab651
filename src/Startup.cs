/*
 * Wires the monitoring module into an ASP.NET Core host in two phases. AddMonitoringModule runs
 * while services are being registered and, if the licence validator returns true, registers the
 * MediatR handlers, settings, db context, repositories and services, AutoMapper profiles,
 * FluentValidation validators, both middlewares and OpenTelemetry. UseMonitoringModule runs on the
 * built app: it adds the tracing and request-logging middleware, maps the health-check endpoint
 * and seeds data. RunMonitoringRecurringJobs is called on its own to schedule the daily Hangfire
 * clean-up of old traces and metrics. Both phases bind the "Monitoring" configuration section.
 */
using System.Diagnostics.CodeAnalysis;
using SeldeLia.DevKit.Application.Extensions;
using SeldeLia.DevKit.Infrastructure.Mapping;
using SeldeLia.DevKit.Infrastructure.Services.LicenseValidator;
using SeldeLia.DevKit.Monitoring.Domain;
using SeldeLia.DevKit.Monitoring.Infrastructure;
using SeldeLia.DevKit.Monitoring.Middlewares;
using FluentValidation;
using Hangfire;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace SeldeLia.DevKit.Monitoring;

public static class Startup
{
    public static void AddMonitoringModule(this WebApplicationBuilder builder)
    {
        // When the check fails the method returns quietly, and none of the module's handlers,
        // repositories, middleware or telemetry are registered.
        if (!LicenseValidatorService.ValidateLicense(builder.Services, 0, "Monitoring"))
            return;

        builder.AddMonitoringModuleServices();
    }

    /// <summary>
    /// The module's own registrations, made once the licence check has passed.
    /// </summary>
    internal static void AddMonitoringModuleServices(this WebApplicationBuilder builder)
    {
        builder.Services.RegisterHandlers(typeof(Startup));

        builder.Services.AddHealthChecks();
        builder.AddMonitoringSettings();

        builder.Services.AddMongoDbContext();

        builder.Services.AddServices();

        builder.Services.AddMappingProfileFromAssemblyContaining<MappingProfile>();

        builder.Services.RegisterBaseModule(typeof(Startup).Assembly);

        builder.Services.AddValidatorsFromAssembly(typeof(Startup).Assembly);

        builder.Services.AddTransient<TracingMiddleware>();
        builder.Services.AddTransient<HttpRequestLoggingMiddleware>();
        
        builder.AddOpenTelemetry();
    }

    [SuppressMessage("ReSharper", "UnusedMethodReturnValue.Local")]
    public static void UseMonitoringModule(this WebApplication app)
    {
        var settings = app.Configuration.GetSection("Monitoring").Get<MonitoringSettings>();

        // Tracing is added before request logging, so in the pipeline it runs first on each
        // request and last on the response.
        app.UseMiddleware<TracingMiddleware>();
        app.UseMiddleware<HttpRequestLoggingMiddleware>();

        // The path is read from Monitoring:Service:HealthCheckPath in the settings bound just
        // above.
        app.MapHealthChecks(settings!.Service!.HealthCheckPath!);

        app.Services.SeedMonitoringData();
    }

    private static void AddMongoDbContext(this IServiceCollection services)
    {
        services.AddScoped<MonitoringDbContext>();
    }

    public static void AddServices(this IServiceCollection services)
    {
        services.AddScoped<ITraceRepository, TraceRepository>();
        services.AddScoped<ILogRepository, LogRepository>();
        services.AddScoped<IMetricRepository, MetricRepository>();
        services.AddScoped<IServiceRepository, ServiceRepository>();

        services.AddScoped<Services.Traces.ITraceService, Services.Traces.TraceService>();
        services.AddScoped<Services.Metrics.IMetricService, Services.Metrics.MetricService>();
        services.AddScoped<Services.Services.IServiceService, Services.Services.ServiceService>();
        services.AddScoped<Services.Logs.ILogService, Services.Logs.LogService>();
        
        services.AddScoped<IOldTracesRemover, OldTracesRemover>();
        services.AddScoped<IOldMetricsRemover, OldMetricsRemover>();
    }

    public static void RunMonitoringRecurringJobs(this IServiceProvider services)
    {
        // A scope is needed because the removers are registered as scoped; it is disposed when the
        // method returns.
        using var scope = services.CreateScope();
        
        var recurringJobManager = scope.ServiceProvider.GetRequiredService<IRecurringJobManager>();
        
        var oldTracesRemover = scope.ServiceProvider.GetService<IOldTracesRemover>();
        var oldMetricsRemover = scope.ServiceProvider.GetService<IOldMetricsRemover>();
        
        // The job id is the concrete class name, so running this again updates the same two daily
        // jobs rather than adding new ones.
        recurringJobManager.AddOrUpdate(oldTracesRemover!.GetType().Name, () => oldTracesRemover.Remove(), Cron.Daily());
        recurringJobManager.AddOrUpdate(oldMetricsRemover!.GetType().Name, () => oldMetricsRemover.Remove(), Cron.Daily());
    }

    private static void AddMonitoringSettings(this WebApplicationBuilder builder)
    {
        // Fails fast: if the section is missing or has no values, Get returns null and startup
        // throws; otherwise the bound object is registered as a singleton for injection.
        var settings = builder.Configuration.GetSection("Monitoring").Get<MonitoringSettings>();

        if (settings is null)
            throw new Exception("The 'Monitoring' settings section is missing or incorrectly configured in 'appsettings.json'. Please ensure it is defined and contains the required configuration.");

        builder.Services.AddSingleton(settings);
    }
}
