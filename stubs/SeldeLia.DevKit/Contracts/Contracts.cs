// Stand-in for the SeldeLia.DevKit framework: the contracts modules share with their host.
using SeldeLia.DevKit.Core.Helpers;

namespace SeldeLia.DevKit.Contracts.Dtos
{
    public class TimestampDto
    {
        public DateTime DateTime { get; set; }
    }

    public class GetEntityDto
    {
        public string Id { get; set; }
        public TimestampDto CreationTime { get; set; }
    }

    public class SearchInputDto
    {
        public string Term { get; set; }
        public int PageNumber { get; set; } = 1;
        public int RecordsPerPage { get; set; } = 20;
        public SortOrder SortOrder { get; set; }
        public DateTime? FromDateTime { get; set; }
        public DateTime? ToDateTime { get; set; }
    }

    public class SearchOutputDto<T>
    {
        public long TotalRecords { get; set; }
        public IEnumerable<T> Items { get; set; }
    }
}

namespace SeldeLia.DevKit.Contracts.Models
{
    public class ApplicationSettings
    {
        public DefaultApplicationSettings Default { get; set; } = new();
    }

    public class DefaultApplicationSettings
    {
        public string Url { get; set; }
    }

    public class Settings
    {
        public MonitoringRetentionSettings Monitoring { get; set; } = new();
    }

    public class MonitoringRetentionSettings
    {
        public int LogsDaysRetentionLimit { get; set; }
        public int MetricsDaysRetentionLimit { get; set; }
    }
}

namespace SeldeLia.DevKit.Contracts.Services
{
    /// <summary>The live settings of the application, handed in by the host.</summary>
    public interface ISettingAccessorService
    {
        Models.Settings Settings { get; }
    }

    /// <summary>Looks users up in the host's user store; both return null for an unknown user.</summary>
    public interface IUserAccessorService
    {
        Task<string> GetUserIdByEmailIfExists(string email);
        Task<string> GetEmailByUserIdIfExists(string userId);
    }
}
