/*
 * Registers AutoMapper maps from the Trace, Log, Metric and Service domain types to their matching
 * Get DTOs, using convention-based member matching.
 */
using AutoMapper;
using SeldeLia.DevKit.Monitoring.Domain;
using SeldeLia.DevKit.Monitoring.Dtos;

namespace SeldeLia.DevKit.Monitoring.Infrastructure
{
    class MappingProfile : Profile
    {
        public MappingProfile()
        {
            CreateMap<Trace, GetTraceDto>();
            CreateMap<Log, GetLogDto>();
            CreateMap<Metric, GetMetricDto>();
            CreateMap<Service, GetServiceDto>();
        }
    }
}
