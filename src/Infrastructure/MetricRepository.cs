/*
 * Reads, aggregates and prunes metric documents in the MongoDB collection taken from
 * MonitoringDbContext. Name lookups return the first matching document. GetMetricsBySecond filters
 * by optional service, metric name and an inclusive time window, then combines samples into
 * one-second buckets in a way chosen by the metric type. RemoveOldMetrics deletes by age, measured
 * back from the current UTC time.
 */
using SeldeLia.DevKit.Infrastructure.Database;
using SeldeLia.DevKit.Monitoring.Domain;
using MongoDB.Driver;

namespace SeldeLia.DevKit.Monitoring.Infrastructure
{
    internal class MetricRepository : MongoDbBaseRepository<Metric>, IMetricRepository
    {
        private readonly IMongoCollection<Metric> _metrics;

        public MetricRepository(MonitoringDbContext dbContext)
            : base(dbContext.Metrics)
        {
            _metrics = dbContext.Metrics;
        }

        public async Task<MetricType> GetMetricType(string metricName)
        {
            var metric = await _metrics.Find(t => t.Name == metricName).FirstOrDefaultAsync();

            // An unknown metric name falls back to Counter instead of failing.
            return metric?.Type ?? MetricType.Counter;
        }

        public async Task<Metric?> GetByNameAsync(string metricName)
        {
            return await _metrics
                .Find(t => t.Name == metricName)
                .FirstOrDefaultAsync();
        }

        public async Task<IEnumerable<string>> GetMetricNames()
        {
            // Grouping on Name yields each distinct metric name once; no sort is applied.
            return await _metrics.Aggregate()
                .Group(t => t.Name, g => new { Name = g.Key })
                .Project(g => g.Name)
                .ToListAsync();
        }

        public async Task<Dictionary<DateTime, double>> GetMetricsBySecond(
            string serviceName,
            string metricName,
            DateTime fromDateTime,
            DateTime toDateTime,
            MetricType metricType
        )
        {
            var builder = Builders<Metric>.Filter;
            var filters = new List<FilterDefinition<Metric>>();

            // A null, empty or whitespace service name adds no service filter, so every service's
            // samples for that metric are included.
            if (!string.IsNullOrWhiteSpace(serviceName))
            {
                filters.Add(builder.Eq(t => t.ServiceName, serviceName));
            }

            filters.Add(builder.Eq(t => t.Name, metricName));
            filters.Add(builder.Gte(t => t.CreationTime.DateTime, fromDateTime));
            filters.Add(builder.Lte(t => t.CreationTime.DateTime, toDateTime));

            var filter = builder.And(filters);

            // The group key drops sub-second precision, so samples at 10:15:30.200 and
            // 10:15:30.900 share the 10:15:30 bucket. Counter sums the bucket, Histogram keeps the
            // value of the latest sample, Summary and Gauge average, and any other type yields 0.
            var dbMetrics = await _metrics.Aggregate()
                .Match(filter)
                .Group(t => new DateTime(
                    t.CreationTime.DateTime.Year,
                    t.CreationTime.DateTime.Month,
                    t.CreationTime.DateTime.Day,
                    t.CreationTime.DateTime.Hour,
                    t.CreationTime.DateTime.Minute,
                    t.CreationTime.DateTime.Second),
                        g => new
                        {
                            Date = g.Key,
                            Value = metricType == MetricType.Counter
                               ? g.Sum(s => s.Value)
                               : metricType == MetricType.Histogram
                                    ? g.OrderByDescending(s => s.CreationTime.DateTime).First().Value
                                    : metricType == MetricType.Summary || metricType == MetricType.Gauge
                                        ? g.Average(s => s.Value)
                                        : 0
                        })
                .SortBy(g => g.Date)
                .ToListAsync();

            // Group keys are distinct, so each second appears only once as a dictionary key.
            return dbMetrics.ToDictionary(r => r.Date, r => r.Value);
        }

        public Task RemoveOldMetrics(int daysRetentionLimit)
        {
            var builder = Builders<Metric>.Filter;
            // With a retention of 30, metrics created more than 30 days before the current UTC
            // time are deleted.
            var filter = builder.Lt(e => e.CreationTime.DateTime, DateTime.UtcNow.AddDays(-daysRetentionLimit));
            return _metrics.DeleteManyAsync(filter);
        }
    }
}
