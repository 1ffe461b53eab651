/*
 * Lifecycle states of a trace; Pending is 0, so a trace whose status field is never assigned reads
 * as Pending.
 */
using System.ComponentModel.DataAnnotations;
using SeldeLia.DevKit.Monitoring.Resources;

namespace SeldeLia.DevKit.Monitoring.Domain;

public enum TraceStatus
{
    [Display(Name = "TraceStatus_Pending", ResourceType = typeof(MonitoringResource))]
    Pending,
    [Display(Name = "TraceStatus_Completed", ResourceType = typeof(MonitoringResource))]
    Completed,
    [Display(Name = "TraceStatus_Incomplete", ResourceType = typeof(MonitoringResource))]
    Incomplete
}
