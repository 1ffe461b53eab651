/*
 * Output shape for a monitored service; Healthy is nullable so it can stay unset.
 */
using SeldeLia.DevKit.Contracts.Dtos;

namespace SeldeLia.DevKit.Monitoring.Dtos;

public class GetServiceDto : GetEntityDto
{
    public GetServiceDto()
    {
    }

    public string Name { get; set; }
    public string Url { get; set; }
    public string HealthCheckPath { get; set; }
    public bool? Healthy { get; set; }
}
