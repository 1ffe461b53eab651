/*
 * Sort keys for trace search, used together with a separate SortOrder; StartDateTime is 0 and
 * therefore the default.
 */
using System.ComponentModel.DataAnnotations;
using SeldeLia.DevKit.Monitoring.Resources;

namespace SeldeLia.DevKit.Monitoring.Domain;

public enum TraceSortBy
{
    [Display(Name = "Trace_SortBy_StartDateTime", ResourceType = typeof(MonitoringResource))]
    StartDateTime,
    [Display(Name = "Trace_SortBy_Duration", ResourceType = typeof(MonitoringResource))]
    Duration
}
