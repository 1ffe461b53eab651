/*
 * Trace search filters added to the shared search input: service, actor, an optional request
 * method, and a sort key.
 */
using SeldeLia.DevKit.Contracts.Dtos;
using SeldeLia.DevKit.Monitoring.Domain;
using System.ComponentModel.DataAnnotations;

namespace SeldeLia.DevKit.Monitoring.Dtos;

public class SearchTracesInputDto : SearchInputDto
{
    public string ServiceName { get; set; }
    public string ActorId { get; set; }
    public RequestMethod? RequestMethod { get; set; }
    public TraceSortBy SortBy { get; set; }
}
