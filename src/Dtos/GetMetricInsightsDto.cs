/*
 * One chart point for metric insights: a time label paired with a value.
 */
using SeldeLia.DevKit.Monitoring.Domain;

namespace SeldeLia.DevKit.Monitoring.Dtos;

public class GetMetricInsightsDto
{
    public string Time { get; set; }
    public double Value { get; set; }

    public GetMetricInsightsDto() { }
}
