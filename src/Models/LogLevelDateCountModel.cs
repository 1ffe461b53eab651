/*
 * Holds a count tied to a log level and a date, with no behavior.
 */
using SeldeLia.DevKit.Monitoring.Domain;

namespace SeldeLia.DevKit.Monitoring.Models
{
    public class LogLevelDateCountModel
    {
        public LogLevel LogLevel { get; set; }
        public DateTime Date { get; set; }
        public long Count { get; set; }
    }
}
