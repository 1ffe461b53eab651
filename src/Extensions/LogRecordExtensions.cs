/*
 * Reads a log record's duration from its CbLogDuration attribute as a double.
 */
using OpenTelemetry.Logs;
using System.Linq;

namespace SeldeLia.DevKit.Monitoring.Extensions;

internal static class LogRecordExtensions
{
    public static double GetLogDuration(this LogRecord log)
    {
        var durationKeyValue = log.Attributes?.FirstOrDefault(a => a.Key == "CbLogDuration");
        // No attribute list, no match or a null value gives 0, as does unparsable text.
        if (durationKeyValue == null || durationKeyValue.Value.Key == null || durationKeyValue.Value.Value == null)
            return 0;

        return double.TryParse(durationKeyValue.Value.Value.ToString(), out var duration)
            ? duration
            : 0;
    }
}
