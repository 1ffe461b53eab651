/*
 * Plain settings classes that configuration binding fills with the monitored service's identity
 * and its logging options.
 */
using Microsoft.Extensions.Logging;

namespace SeldeLia.DevKit.Monitoring.Infrastructure;

public class MonitoringSettings
{
    /// <summary>
    /// The nested objects are created up front so Service and Logging are not null when
    /// configuration omits those sections; HealthCheckPath likewise defaults to "/health" unless
    /// overridden.
    /// </summary>
    public MonitoringSettings()
    {
        Service = new ServiceSettings();
        Logging = new LoggingSettings();
    }
    public ServiceSettings Service { get; set; }
    public LoggingSettings Logging { get; set; }
}

public class ServiceSettings
{
    public ServiceSettings()
    {
        HealthCheckPath = "/health";
    }
    public string Name { get; set; }
    public string HealthCheckPath { get; set; }
}

public class LoggingSettings
{
    public LogLevel MinimumLogLevel { get; set; }
    /// <summary>
    /// Unlike the other collections here, Filters has no default, so it stays null unless
    /// configuration supplies entries.
    /// </summary>
    public Dictionary<string, LogLevel> Filters { get; set; }
    public bool IncludeFormattedMessage { get; set; }
    public bool IncludeScopes { get; set; }
    public bool ParseStateValues { get; set; }
}
