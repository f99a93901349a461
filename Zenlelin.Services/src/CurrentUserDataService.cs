/*
 * Reads the signed-in user's "UserId" claim from the current HTTP request once, at construction,
 * and resolves the user name and company from the Identity user store on demand. An
 * unauthenticated request leaves the id null.
 */
using System;
using System.Data.Entity;
using System.Linq;
using System.Web;
using Zenlelin.Domain.Core.Constants.Web;
using Zenlelin.Domain.Core.Entities;
using Zenlelin.Services.Interfaces;
using Microsoft.AspNet.Identity;

namespace Zenlelin.Services
{
    public class CurrentUserDataService : ICurrentUserDataService
    {
        private readonly UserManager<ApplicationUser> _userManager;
        private readonly string currentUserId;

        public CurrentUserDataService(UserManager<ApplicationUser> userManager)
        {
            _userManager = userManager;
            var userClaimsIdentity = (System.Security.Claims.ClaimsIdentity)HttpContext.Current.User.Identity;

            if (!userClaimsIdentity.IsAuthenticated)
            {
                return;
            }
            currentUserId = userClaimsIdentity.FindFirst("UserId")?.Value;
        }

        /// <summary>
        /// Each read builds a new Lazy, so nothing is cached between reads. Value throws
        /// UnauthorizedAccessException when no id was found.
        /// </summary>
        public Lazy<string> UserId => new Lazy<string>(() => currentUserId ?? throw new UnauthorizedAccessException(ExceptionMessagesWebConstants.NotPresentUserInfoInHttpRequest));

        public Lazy<string> UserName => new Lazy<string>(() =>
        {
            return GetUserName();
        });

        public Lazy<int> CompanyId => new Lazy<int>(() =>
        {
            return GetUserCompany();
        });

        private int GetUserCompany()
        {
            // Throws ArgumentNullException when no user has that id; UserId.Value throws first if
            // the id is missing.
            return (_userManager.Users.Include(x => x.Company).FirstOrDefault(x => x.Id == UserId.Value) ?? throw new ArgumentNullException(ExceptionMessagesWebConstants.UnknownCompany)).CompanyId;
        }

        private string GetUserName()
        {
            // Yields null when no user matches the id.
            return _userManager.Users.FirstOrDefault(x => x.Id == UserId.Value)?.UserName;
        }
    }
}
