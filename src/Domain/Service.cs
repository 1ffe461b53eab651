/*
 * Represents a monitored service by name, base URL and health-check path; Create forwards to the
 * constructor, and Update can later replace the URL and path, while the name is only set at
 * construction.
 */
using SeldeLia.DevKit.Domain.Entities;

namespace SeldeLia.DevKit.Monitoring.Domain;

public class Service : Entity
{
    public Service(string name, string url, string healthCheckPath)
    {
        Name = name;
        Url = url;
        HealthCheckPath = healthCheckPath;
    }

    public string Name { get; private set; }
    public string Url { get; private set; }
    public string HealthCheckPath { get; private set; }

    public static Service Create(string name, string url, string healthCheckPath)
    {
        return new Service(name, url, healthCheckPath);
    }

    public void Update(string url, string healthCheckPath)
    {
        Url = url;
        HealthCheckPath = healthCheckPath;
    }
}
