/*
 * HTTP verbs plus SignalR, used as the optional request-method filter in trace search; Unknown
 * comes first, so it is the default value 0 of an unset field.
 */
using System.ComponentModel.DataAnnotations;
using SeldeLia.DevKit.Monitoring.Resources;

namespace SeldeLia.DevKit.Monitoring.Domain;

public enum RequestMethod
{
    [Display(Name = "RequestMethod_Unknown", ResourceType = typeof(MonitoringResource))]
    Unknown,
    [Display(Name = "RequestMethod_Get", ResourceType = typeof(MonitoringResource))]
    Get,
    [Display(Name = "RequestMethod_Post", ResourceType = typeof(MonitoringResource))]
    Post,
    [Display(Name = "RequestMethod_Put", ResourceType = typeof(MonitoringResource))]
    Put,
    [Display(Name = "RequestMethod_Delete", ResourceType = typeof(MonitoringResource))]
    Delete,
    [Display(Name = "RequestMethod_Patch", ResourceType = typeof(MonitoringResource))]
    Patch,
    /// <summary>
    /// SignalR sits last, at value 6, so new members added after it leave the earlier values
    /// unchanged.
    /// </summary>
    [Display(Name = "RequestMethod_SignalR", ResourceType = typeof(MonitoringResource))]
    SignalR
}
