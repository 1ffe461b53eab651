/*
 * Groups dated count points under a log level; Data starts as an empty list so points can be
 * appended without a null check.
 */
using SeldeLia.DevKit.Monitoring.Domain;

namespace SeldeLia.DevKit.Monitoring.Dtos;

public class GetLogLevelInsightsDto
{
    public GetLogLevelInsightsDto()
    {
        Data = new List<GetLogLevelInsightsDataPointsDto>();
    }

    public LogLevel LogLevel { get; set; }
    public List<GetLogLevelInsightsDataPointsDto> Data { get; set; }
}

public class GetLogLevelInsightsDataPointsDto
{
    public GetLogLevelInsightsDataPointsDto() { }
    public string Date { get; set; }
    public long Count { get; set; }
}
