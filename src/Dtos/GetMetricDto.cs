/*
 * Output shape for one metric reading, carrying Metric's name, value, description, unit and type
 * but not its service name.
 */
using SeldeLia.DevKit.Contracts.Dtos;
using SeldeLia.DevKit.Monitoring.Domain;

namespace SeldeLia.DevKit.Monitoring.Dtos;

public class GetMetricDto : GetEntityDto
{
    public string Name { get; set; }
    public double Value { get; set; }
    public string Description { get; set; }
    public MetricUnit Unit { get; set; }
    public MetricType Type { get; set; }
    public GetMetricDto()
    {
    }
}
