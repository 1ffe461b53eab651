/*
 * Date-range filter for insights, defaulting to local midnight ten days ago through the last tick
 * of today.
 */
using System;

namespace SeldeLia.DevKit.Monitoring.Dtos;

public class SearchInsightsInputDto
{
    public SearchInsightsInputDto()
    {
        var now = DateTime.Today;
        FromDateTime = now.AddDays(-10);
        ToDateTime = now.AddDays(1).AddTicks(-1);
    }

    public string ServiceName { get; set; }
    public DateTime FromDateTime { get; set; }
    public DateTime ToDateTime { get; set; }
}
