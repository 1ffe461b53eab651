/*
 * Units a metric value is measured in, numbered by declaration order from Percentage as 0 to
 * Custom as 8.
 */
using System.ComponentModel.DataAnnotations;
using SeldeLia.DevKit.Monitoring.Resources;

namespace SeldeLia.DevKit.Monitoring.Domain;

public enum MetricUnit
{
    /// <summary>
    /// Display names are keys into MonitoringResource; inserting a member here would shift the
    /// numeric value of every member after it.
    /// </summary>
    [Display(Name = "MetricUnit_Percentage", ResourceType = typeof(MonitoringResource))]
    Percentage,
    [Display(Name = "MetricUnit_Bytes", ResourceType = typeof(MonitoringResource))]
    Bytes,
    [Display(Name = "MetricUnit_Seconds", ResourceType = typeof(MonitoringResource))]
    Seconds,
    [Display(Name = "MetricUnit_Count", ResourceType = typeof(MonitoringResource))]
    Count,
    [Display(Name = "MetricUnit_Temperature", ResourceType = typeof(MonitoringResource))]
    Temperature,
    Voltage,
    Amperes,
    Watts,
    [Display(Name = "MetricUnit_Custom", ResourceType = typeof(MonitoringResource))]
    Custom
}
