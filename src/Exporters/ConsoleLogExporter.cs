/*
 * Writes each finished log record to standard output as colored text using ANSI escape sequences.
 * The level picks the prefix sequence; the first line shows the lowercase level, the UTC
 * timestamp, the category, an optional duration suffix and a colon, followed by the formatted
 * message and any exception text on the next lines.
 */
using OpenTelemetry;
using OpenTelemetry.Logs;
using System;

namespace SeldeLia.DevKit.Monitoring.Exporters;

using Extensions;
using Microsoft.Extensions.Logging;

internal class ConsoleLogExporter : BaseProcessor<LogRecord>
{
    public override void OnEnd(LogRecord logRecord)
    {
        string levelColor;
        // Levels not listed, such as None, fall to the default sequence.
        switch (logRecord.LogLevel)
        {
            case LogLevel.Trace:
                levelColor = "\u001B[32m";
                break;
            case LogLevel.Debug:
                levelColor = "\u001B[36m";
                break;
            case LogLevel.Information:
                levelColor = "\u001B[32m";
                break;
            case LogLevel.Warning:
                levelColor = "\u001B[33m";
                break;
            case LogLevel.Error:
            case LogLevel.Critical:
                levelColor = "\u001B[31m";
                break;
            default:
                levelColor = "\u001B[37m";
                break;
        }

        const string resetColor = "\u001B[0m";
        const string messageColor = "\u001B[35m";
        const string categoryColor = "\u001B[36m";
        const string durationColor = "\u001B[32m";
        const string exColor = "\u001B[38;5;88m";
        const string postfix = ":";

        // Every colored segment ends with the reset sequence so the color does not carry into
        // later console output; without an exception an empty colored segment is still written.
        var text = $"{levelColor}{logRecord.LogLevel.ToString().ToLowerInvariant()}{resetColor} " +
                   $"{messageColor}{logRecord.Timestamp.ToUniversalTime():yyyy-MM-dd HH:mm:ss.fff zzz}{resetColor} " +
                   $"{categoryColor}{logRecord.CategoryName}{resetColor}" +
                   $"{durationColor}{GetDuration(logRecord)}{resetColor}" +
                   $"{postfix}{Environment.NewLine}" +
                   $"{logRecord.FormattedMessage}{Environment.NewLine}" +
                   $"{exColor}{logRecord.Exception?.ToString() ?? string.Empty}{resetColor}";

        Console.WriteLine(text);
    }

    private string GetDuration(LogRecord log)
    {
        var duration = log.GetLogDuration();
        // A duration of 0, which is also the fallback when no duration attribute is found, prints
        // nothing; a duration of 12.5 prints " (12.5 ms)".
        return duration <= 0 ? "" : $" ({duration} ms)";
    }
}
