/*
 * Pairs an HTTP status code with how many times it occurred.
 */
namespace SeldeLia.DevKit.Monitoring.Dtos;
public class GetStatusCodeInsightsDto
{
    public int StatusCode { get; set; }
    public long Count { get; set; }
}
