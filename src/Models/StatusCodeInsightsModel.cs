/*
 * Pairs an HTTP status code with a count; plain data, no logic.
 */
namespace SeldeLia.DevKit.Monitoring.Models
{
    public class StatusCodeInsightsModel
    {
        public int StatusCode { get; set; }
        public long Count { get; set; }
    }
}
