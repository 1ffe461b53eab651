// Stand-ins for the services a host application hands the module. The host's users live in another module,
// its settings in its own store: here both come from configuration.
using System.Security.Claims;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using SeldeLia.DevKit.Application.Srvices;
using SeldeLia.DevKit.Contracts.Models;
using SeldeLia.DevKit.Contracts.Services;

namespace HostStandIns;

/// <summary>The signed-in user's id from the current request's claims; null outside a request.</summary>
public class CurrentUser(IHttpContextAccessor httpContextAccessor) : ICurrentUser
{
    public string GetUserId() => httpContextAccessor.HttpContext?.User.FindFirst(ClaimTypes.NameIdentifier)?.Value;
}

/// <summary>The users listed in the "Users" section of configuration, each with an Id and an Email.</summary>
public class UserAccessorService(IConfiguration configuration) : IUserAccessorService
{
    private record User(string Id, string Email);

    private IEnumerable<User> Users => configuration.GetSection("Users").Get<List<User>>() ?? [];

    public Task<string> GetUserIdByEmailIfExists(string email) =>
        Task.FromResult(Users.FirstOrDefault(u => string.Equals(u.Email, email, StringComparison.OrdinalIgnoreCase))?.Id);

    public Task<string> GetEmailByUserIdIfExists(string userId) =>
        Task.FromResult(Users.FirstOrDefault(u => u.Id == userId)?.Email);
}

/// <summary>The "Settings" section of configuration, read again at each access.</summary>
public class SettingAccessorService(IConfiguration configuration) : ISettingAccessorService
{
    public Settings Settings => configuration.GetSection("Settings").Get<Settings>() ?? new Settings();
}
