/*
 * Declares metric storage on top of the shared base repository: lookup by name, metric type and
 * name listing, per-second value series for a service over a time range, and retention cleanup by
 * day count.
 */
using SeldeLia.DevKit.Domain.Services;
using MongoDB.Driver;

namespace SeldeLia.DevKit.Monitoring.Domain;

public interface IMetricRepository : IBaseRepository<Metric>
{
    Task<Metric> GetByNameAsync(string metricName);
    Task<MetricType> GetMetricType(string metricName);
    Task<IEnumerable<string>> GetMetricNames();
    Task<Dictionary<DateTime, double>> GetMetricsBySecond(
        string serviceName,
        string metricName,
        DateTime fromDateTime,
        DateTime toDateTime,
        MetricType metricType);
    Task RemoveOldMetrics(int daysRetentionLimit);
}
