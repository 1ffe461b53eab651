/*
 * Log severities in declaration order, so their underlying values run from Trace as 0 to Critical
 * as 5; each Display attribute names a key that is looked up on MonitoringResource for the
 * localized label.
 */
using System.ComponentModel.DataAnnotations;
using SeldeLia.DevKit.Monitoring.Resources;

namespace SeldeLia.DevKit.Monitoring.Domain;

public enum LogLevel
{
    [Display(Name = "LogLevel_Trace", ResourceType = typeof(MonitoringResource))]
    Trace,
    [Display(Name = "LogLevel_Debug", ResourceType = typeof(MonitoringResource))]
    Debug,
    [Display(Name = "LogLevel_Information", ResourceType = typeof(MonitoringResource))]
    Information,
    [Display(Name = "LogLevel_Warning", ResourceType = typeof(MonitoringResource))]
    Warning,
    [Display(Name = "LogLevel_Error", ResourceType = typeof(MonitoringResource))]
    Error,
    [Display(Name = "LogLevel_Critical", ResourceType = typeof(MonitoringResource))]
    Critical
}
