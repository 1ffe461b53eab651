/*
 * Registers what the monitoring module needs from its host: MongoDB and application settings bound
 * from configuration, the current user and the user and setting accessors, and Hangfire with
 * in-memory storage plus a server to run its jobs.
 */
using Hangfire;
using Hangfire.InMemory;
using HostStandIns;
using SeldeLia.DevKit.Application.Srvices;
using SeldeLia.DevKit.Contracts.Models;
using SeldeLia.DevKit.Contracts.Services;
using SeldeLia.DevKit.Infrastructure.Database;

namespace Example;

public static class HostSetup
{
    /// <summary>What the host hands the module before AddMonitoringModule: settings, users, Hangfire.</summary>
    public static void AddMonitoringHost(this WebApplicationBuilder builder)
    {
        // Get returns null when the section is absent; the ! only silences the nullable warning.
        builder.Services.AddSingleton(builder.Configuration.GetSection("MongoDb").Get<MongoDbSettings>()!);
        builder.Services.AddSingleton(builder.Configuration.GetSection("Application").Get<ApplicationSettings>()!);
        builder.Services.AddHttpContextAccessor();
        builder.Services.AddScoped<ICurrentUser, CurrentUser>();
        builder.Services.AddScoped<IUserAccessorService, UserAccessorService>();
        builder.Services.AddSingleton<ISettingAccessorService, SettingAccessorService>();
        builder.Services.AddHangfire(configuration => configuration.UseInMemoryStorage());
        builder.Services.AddHangfireServer();
    }
}
