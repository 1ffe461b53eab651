/*
 * Kinds of metric, numbered by declaration order from Gauge as 0 to Custom as 4; the Display names
 * are resource keys resolved through MonitoringResource to produce localized labels.
 */
using System.ComponentModel.DataAnnotations;
using SeldeLia.DevKit.Monitoring.Resources;

namespace SeldeLia.DevKit.Monitoring.Domain;

public enum MetricType
{
    [Display(Name = "MetricType_Gauge", ResourceType = typeof(MonitoringResource))]
    Gauge,
    [Display(Name = "MetricType_Counter", ResourceType = typeof(MonitoringResource))]
    Counter,
    [Display(Name = "MetricType_Histogram", ResourceType = typeof(MonitoringResource))]
    Histogram,
    [Display(Name = "MetricType_Summary", ResourceType = typeof(MonitoringResource))]
    Summary,
    [Display(Name = "MetricType_Custom", ResourceType = typeof(MonitoringResource))]
    Custom
}
