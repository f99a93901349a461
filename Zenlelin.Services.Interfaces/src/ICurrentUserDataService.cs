/*
 * Gives the current user's company id, user id and user name as Lazy values, so each is worked out
 * on its first Value read.
 */
using System;

namespace Zenlelin.Services.Interfaces
{
    public interface ICurrentUserDataService
    {
        Lazy<int> CompanyId { get; }
        Lazy<string> UserId { get; }
        Lazy<string> UserName { get; }
    }
}
