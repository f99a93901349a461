// Stand-in for ASP.NET Identity's UserValidator<TUser> (not served): the user name must be given and
// unique, and by default hold only letters, digits, '@', '_' and '.'; with RequireUniqueEmail the e-mail
// must be valid and unique too.
using System;
using System.Collections.Generic;
using System.Net.Mail;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNet.Identity.EntityFramework;

namespace Microsoft.AspNet.Identity
{
    public class UserValidator<TUser>
        where TUser : IdentityUser
    {
        private readonly UserManager<TUser> _manager;

        public UserValidator(UserManager<TUser> manager)
        {
            _manager = manager;
            AllowOnlyAlphanumericUserNames = true;
        }

        public bool AllowOnlyAlphanumericUserNames { get; set; }

        public bool RequireUniqueEmail { get; set; }

        public virtual async Task<IdentityResult> ValidateAsync(TUser user)
        {
            var errors = new List<string>();
            if (string.IsNullOrWhiteSpace(user.UserName))
            {
                errors.Add("Name cannot be null or empty.");
            }
            else
            {
                if (AllowOnlyAlphanumericUserNames && !Regex.IsMatch(user.UserName, @"^[A-Za-z0-9@_\.]+$"))
                {
                    errors.Add("User name " + user.UserName + " is invalid, can only contain letters or digits.");
                }
                TUser owner = await _manager.FindByNameAsync(user.UserName).ConfigureAwait(false);
                // Owner and user ids are compared ignoring case here. ASP.NET Identity compares
                // them exactly, so in this stub ids that differ only in case count as the same
                // user.
                if (owner != null && !string.Equals(owner.Id, user.Id, StringComparison.OrdinalIgnoreCase))
                {
                    errors.Add("Name " + user.UserName + " is already taken.");
                }
            }

            if (RequireUniqueEmail)
            {
                if (string.IsNullOrWhiteSpace(user.Email))
                {
                    errors.Add("Email cannot be null or empty.");
                }
                else
                {
                    try
                    {
                        new MailAddress(user.Email);
                    }
                    catch (FormatException)
                    {
                        errors.Add("Email '" + user.Email + "' is invalid.");
                    }
                    TUser owner = await _manager.FindByEmailAsync(user.Email).ConfigureAwait(false);
                    if (owner != null && !string.Equals(owner.Id, user.Id, StringComparison.OrdinalIgnoreCase))
                    {
                        errors.Add("Email '" + user.Email + "' is already taken.");
                    }
                }
            }

            return errors.Count == 0 ? IdentityResult.Success : IdentityResult.Failed(errors.ToArray());
        }
    }
}
