/*
 * Holds one recorded measurement value for a named metric of a service, with its unit, kind and
 * description; Create forwards to the constructor.
 */
using SeldeLia.DevKit.Domain.Entities;

namespace SeldeLia.DevKit.Monitoring.Domain;

public sealed class Metric : Entity
{
    public Metric(string name, string serviceName, double value, MetricUnit unit, MetricType type, string description)
    {
        Name = name;
        ServiceName = serviceName;
        Value = value;
        Unit = unit;
        Type = type;
        Description = description;
    }

    public string Name { get; set; }
    public string ServiceName { get; set; }
    /// <summary>
    /// Only Value has a private setter, so after construction just the descriptive fields can be
    /// reassigned.
    /// </summary>
    public double Value { get; private set; }
    public string Description { get; set; }
    public MetricUnit Unit { get; set; }
    public MetricType Type { get; set; }

    public static Metric Create(string name, string serviceName, double value, MetricUnit unit, MetricType type, string description)
    {
        return new Metric(name, serviceName, value, unit, type, description);
    }
}
