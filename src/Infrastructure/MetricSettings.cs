/*
 * Settings object whose constructor turns it on and sets the day retention limit to int.MaxValue.
 */
namespace SeldeLia.DevKit.Monitoring.Infrastructure;

public class MetricSettings
{
    public MetricSettings()
    {
        Enabled = true;
        DaysRetentionLimit = int.MaxValue;
    }
    public bool Enabled { get; set; }
    public int DaysRetentionLimit { get; set; }
}
