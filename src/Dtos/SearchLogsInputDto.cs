/*
 * Log search filters; TakeCount defaults to 30 while every other filter starts null, leaving it
 * unset for the search.
 */
using SeldeLia.DevKit.Monitoring.Domain;
using System.ComponentModel.DataAnnotations;

namespace SeldeLia.DevKit.Monitoring.Dtos;

public class SearchLogsInputDto
{
    public SearchLogsInputDto()
    {
        TakeCount= 30;
    }

    public int TakeCount { get; set; }
    public string ServiceName { get; set; }
    public string Term { get; set; }
    public DateTime? FromDateTime { get; set; }
    public DateTime? ToDateTime { get; set; }
    public LogLevel? LogLevel { get; set; }
}
