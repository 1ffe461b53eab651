/*
 * Converts each exported OpenTelemetry metric into domain Metric rows, one per metric point,
 * tagged with the configured service name, then stores them. Type and unit are mapped to domain
 * enums once per metric, and each point's value is read according to the OpenTelemetry type. Rows
 * for the whole batch are collected first and then added with one Add call each.
 */
using SeldeLia.DevKit.Monitoring.Domain;
using SeldeLia.DevKit.Monitoring.Infrastructure;
using OpenTelemetry;
using OpenTelemetry.Metrics;
using System.Transactions;
using Metric = OpenTelemetry.Metrics.Metric;
using MetricType = OpenTelemetry.Metrics.MetricType;

namespace SeldeLia.DevKit.Monitoring.Exporters;

internal class MongoMetricExporter : BaseExporter<Metric>
{
    private readonly IMetricRepository _metricRepository;
    private readonly MonitoringSettings _monitoringSettings;

    public MongoMetricExporter(IMetricRepository metricRepository, MonitoringSettings monitoringSettings)
    {
        this._metricRepository = metricRepository;
        this._monitoringSettings = monitoringSettings;
    }

    public override ExportResult Export(in Batch<Metric> batch)
    {
        List<Domain.Metric> metrics = new List<Domain.Metric>();
        foreach (var metric in batch)
        {
            Domain.MetricType mappedType = MapMetricType(metric.MetricType);
            Domain.MetricUnit mappedUnit = DetermineMetricUnit(metric.Unit);

            // Points are iterated by readonly reference, avoiding a copy of each point struct.
            foreach (ref readonly var point in metric.GetMetricPoints())
            {
                double value = ExtractValue(metric.MetricType, in point);

                // A null description is stored as an empty string.
                var domainMetric = Domain.Metric.Create(metric.Name, _monitoringSettings.Service.Name, value, mappedUnit, mappedType, metric.Description ?? string.Empty);

                metrics.Add(domainMetric);
            }
        }

        foreach (var item in metrics)
        {
            _metricRepository.Add(item);
        }
        return ExportResult.Success;
    }

    /// <summary>
    /// Sums, monotonic or not, become Counter; unrecognised types become Custom.
    /// </summary>
    private static Domain.MetricType MapMetricType(MetricType otelType)
    {
        return otelType switch
        {
            MetricType.LongSum or MetricType.DoubleSum or MetricType.LongSumNonMonotonic or MetricType.DoubleSumNonMonotonic => Domain.MetricType.Counter,
            MetricType.LongGauge or MetricType.DoubleGauge => Domain.MetricType.Gauge,
            MetricType.Histogram or MetricType.ExponentialHistogram => Domain.MetricType.Histogram,
            _ => Domain.MetricType.Custom
        };
    }

    /// <summary>
    /// Sum types yield the aggregated sum, gauges their last value and both histogram kinds their
    /// sum; long values widen to double, and unlisted types yield 0.
    /// </summary>
    private static double ExtractValue(MetricType metricType, in MetricPoint point)
    {
        return metricType switch
        {
            MetricType.LongSum => point.GetSumLong(),
            MetricType.LongSumNonMonotonic => point.GetSumLong(),
            MetricType.DoubleSum => point.GetSumDouble(),
            MetricType.DoubleSumNonMonotonic => point.GetSumDouble(),
            MetricType.LongGauge => point.GetGaugeLastValueLong(),
            MetricType.DoubleGauge => point.GetGaugeLastValueDouble(),
            MetricType.Histogram => point.GetHistogramSum(),
            MetricType.ExponentialHistogram => point.GetHistogramSum(),
            _ => 0
        };
    }

    /// <summary>
    /// Only the exact unit strings listed are recognised: "s" maps to Seconds, the bracketed
    /// annotation units to Count, and anything else, including null, to Custom.
    /// </summary>
    private MetricUnit DetermineMetricUnit(string unit)
    {
        return unit switch
        {
            "s" => MetricUnit.Seconds,
            "{request}" => MetricUnit.Count,
            "{connection}" => MetricUnit.Count,
            "{match_attempt}" => MetricUnit.Count,
            _ => MetricUnit.Custom
        };
    }
}
