/*
 * Internal contract for a parameterless asynchronous removal of old metrics.
 */
namespace SeldeLia.DevKit.Monitoring.Domain;

internal interface IOldMetricsRemover
{
    Task Remove();
}
