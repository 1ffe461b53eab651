/*
 * Internal contract for a parameterless asynchronous removal of old traces.
 */
namespace SeldeLia.DevKit.Monitoring.Domain;

internal interface IOldTracesRemover
{
    Task Remove();
}
