/*
 * Makes sure a service record for this application exists in storage and matches the current
 * settings. SeedMonitoringData opens a DI scope, resolves both settings objects and passes them to
 * SeedService. SeedService looks the service up by its configured name, then either inserts a new
 * record or refreshes the URL and health-check path on the one it found.
 */
using SeldeLia.DevKit.Contracts.Models;
using SeldeLia.DevKit.Monitoring.Domain;
using Microsoft.Extensions.DependencyInjection;

namespace SeldeLia.DevKit.Monitoring.Infrastructure;

internal static class MonitoringDbSeeder
{
    public static void SeedMonitoringData(this IServiceProvider serviceProvider)
    {
        // Create a scope to get services
        using var scope = serviceProvider.CreateScope();

        // Get the required services
        var monitoringSettings = scope.ServiceProvider.GetService<MonitoringSettings>()!;
        var applicationSettings = scope.ServiceProvider.GetService<ApplicationSettings>()!;

        // Seed the data
        scope.SeedService(monitoringSettings, applicationSettings);
    }

    private static void SeedService(this IServiceScope serviceScope, MonitoringSettings monitoringSettings, ApplicationSettings applicationSettings)
    {
        var serviceRepository = serviceScope.ServiceProvider.GetService<IServiceRepository>()!;

        var savedService = serviceRepository.GetByName(monitoringSettings.Service.Name);

        // Example: on the first start, name "A" finds nothing, so a new Service is added and the
        // early return skips the update. A later start finds "A" and only refreshes Url and
        // HealthCheckPath, keeping the name.
        if (savedService is null)
        {
            var service = Service.Create(monitoringSettings.Service.Name, applicationSettings.Default.Url, monitoringSettings.Service.HealthCheckPath);
            
            serviceRepository.Add(service);

            return;
        }

        savedService.Update(applicationSettings.Default.Url, monitoringSettings.Service.HealthCheckPath);

        serviceRepository.Update(savedService);
    }
}
