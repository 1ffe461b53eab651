/*
 * One point of trace insights: a date label and its count.
 */
namespace SeldeLia.DevKit.Monitoring.Dtos;
public class GetTraceInsightsDto
{
    public string Date { get; set; }
    public long Count { get; set; }
}
