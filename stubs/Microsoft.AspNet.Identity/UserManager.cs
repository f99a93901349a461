// Stand-in for ASP.NET Identity's UserManager<TUser> (not served): the members the project calls, over the
// stand-in user store. E-mail confirmation and password reset tokens are signed with the user's security
// stamp (HMAC-SHA256) and last 24 hours; a password change or reset renews the stamp, which voids them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNet.Identity.EntityFramework;

namespace Microsoft.AspNet.Identity
{
    public class UserManager<TUser>
        where TUser : IdentityUser
    {
        private const int MinimumPasswordLength = 6;
        private static readonly TimeSpan TokenLifespan = TimeSpan.FromHours(24);

        private readonly UserStore<TUser> _store;

        public UserManager(UserStore<TUser> store)
        {
            _store = store ?? throw new ArgumentNullException(nameof(store));
            UserValidator = new UserValidator<TUser>(this);
            PasswordHasher = new PasswordHasher();
        }

        public IQueryable<TUser> Users => _store.Users;

        public UserValidator<TUser> UserValidator { get; set; }

        public PasswordHasher PasswordHasher { get; set; }

        public IIdentityMessageService EmailService { get; set; }

        public Task<TUser> FindByIdAsync(string userId)
        {
            return _store.FindByIdAsync(userId);
        }

        public Task<TUser> FindByNameAsync(string userName)
        {
            return _store.FindByNameAsync(userName);
        }

        public Task<TUser> FindByEmailAsync(string email)
        {
            return _store.FindByEmailAsync(email);
        }

        public async Task<TUser> FindAsync(string userName, string password)
        {
            TUser user = await FindByNameAsync(userName).ConfigureAwait(false);
            return user != null && PasswordHasher.VerifyHashedPassword(user.PasswordHash, password) != PasswordVerificationResult.Failed
                ? user
                : null;
        }

        public async Task<IdentityResult> CreateAsync(TUser user, string password)
        {
            IdentityResult result = await UserValidator.ValidateAsync(user).ConfigureAwait(false);
            if (!result.Succeeded)
            {
                return result;
            }
            result = ValidatePassword(password);
            if (!result.Succeeded)
            {
                return result;
            }
            user.PasswordHash = PasswordHasher.HashPassword(password);
            user.SecurityStamp = Guid.NewGuid().ToString();
            await _store.CreateAsync(user).ConfigureAwait(false);
            return IdentityResult.Success;
        }

        public async Task<IdentityResult> UpdateAsync(TUser user)
        {
            IdentityResult result = await UserValidator.ValidateAsync(user).ConfigureAwait(false);
            if (result.Succeeded)
            {
                await _store.UpdateAsync(user).ConfigureAwait(false);
            }
            return result;
        }

        public async Task<IdentityResult> DeleteAsync(TUser user)
        {
            await _store.DeleteAsync(user).ConfigureAwait(false);
            return IdentityResult.Success;
        }

        public async Task<IList<string>> GetRolesAsync(string userId)
        {
            return await _store.GetRolesAsync(await FindRequiredAsync(userId).ConfigureAwait(false)).ConfigureAwait(false);
        }

        public Task<IdentityResult> AddToRoleAsync(string userId, string role)
        {
            return AddToRolesAsync(userId, role);
        }

        public async Task<IdentityResult> AddToRolesAsync(string userId, params string[] roles)
        {
            TUser user = await FindRequiredAsync(userId).ConfigureAwait(false);
            IList<string> current = await _store.GetRolesAsync(user).ConfigureAwait(false);
            // Every role is checked, ignoring case, before any is added. The real manager compares
            // case-sensitively and adds roles one by one until it meets one already held. It then
            // ends with UpdateAsync.
            if (roles.Any(r => current.Contains(r, StringComparer.OrdinalIgnoreCase)))
            {
                return IdentityResult.Failed("User already in role.");
            }
            foreach (string role in roles)
            {
                await _store.AddToRoleAsync(user, role).ConfigureAwait(false);
            }
            return IdentityResult.Success;
        }

        public async Task<IdentityResult> RemoveFromRolesAsync(string userId, params string[] roles)
        {
            TUser user = await FindRequiredAsync(userId).ConfigureAwait(false);
            IList<string> current = await _store.GetRolesAsync(user).ConfigureAwait(false);
            // The check is made up front and ignores case, as in AddToRolesAsync. The real manager
            // instead removes roles in turn.
            if (roles.Any(r => !current.Contains(r, StringComparer.OrdinalIgnoreCase)))
            {
                return IdentityResult.Failed("User is not in role.");
            }
            foreach (string role in roles)
            {
                await _store.RemoveFromRoleAsync(user, role).ConfigureAwait(false);
            }
            return IdentityResult.Success;
        }

        public async Task<IdentityResult> ChangePasswordAsync(string userId, string currentPassword, string newPassword)
        {
            TUser user = await FindRequiredAsync(userId).ConfigureAwait(false);
            if (PasswordHasher.VerifyHashedPassword(user.PasswordHash, currentPassword) == PasswordVerificationResult.Failed)
            {
                return IdentityResult.Failed("Incorrect password.");
            }
            return await SetPasswordAsync(user, newPassword).ConfigureAwait(false);
        }

        public Task<string> GeneratePasswordResetTokenAsync(string userId)
        {
            return GenerateTokenAsync("ResetPassword", userId);
        }

        public async Task<IdentityResult> ResetPasswordAsync(string userId, string token, string newPassword)
        {
            TUser user = await FindRequiredAsync(userId).ConfigureAwait(false);
            if (!IsTokenValid("ResetPassword", user, token))
            {
                return IdentityResult.Failed("Invalid token.");
            }
            return await SetPasswordAsync(user, newPassword).ConfigureAwait(false);
        }

        public Task<string> GenerateEmailConfirmationTokenAsync(string userId)
        {
            return GenerateTokenAsync("Confirmation", userId);
        }

        public async Task<IdentityResult> ConfirmEmailAsync(string userId, string token)
        {
            TUser user = await FindRequiredAsync(userId).ConfigureAwait(false);
            if (!IsTokenValid("Confirmation", user, token))
            {
                return IdentityResult.Failed("Invalid token.");
            }
            user.EmailConfirmed = true;
            // Saved without UserValidator, unlike the real manager, which saves through
            // UpdateAsync. SetPasswordAsync does the same.
            await _store.UpdateAsync(user).ConfigureAwait(false);
            return IdentityResult.Success;
        }

        public async Task<bool> IsEmailConfirmedAsync(string userId)
        {
            return (await FindRequiredAsync(userId).ConfigureAwait(false)).EmailConfirmed;
        }

        public async Task SendEmailAsync(string userId, string subject, string body)
        {
            TUser user = await FindRequiredAsync(userId).ConfigureAwait(false);
            if (EmailService != null)
            {
                await EmailService.SendAsync(new IdentityMessage { Destination = user.Email, Subject = subject, Body = body }).ConfigureAwait(false);
            }
        }

        private async Task<TUser> FindRequiredAsync(string userId)
        {
            return await FindByIdAsync(userId).ConfigureAwait(false)
                ?? throw new InvalidOperationException("UserId not found.");
        }

        private async Task<IdentityResult> SetPasswordAsync(TUser user, string newPassword)
        {
            IdentityResult result = ValidatePassword(newPassword);
            if (!result.Succeeded)
            {
                return result;
            }
            user.PasswordHash = PasswordHasher.HashPassword(newPassword);
            user.SecurityStamp = Guid.NewGuid().ToString();
            await _store.UpdateAsync(user).ConfigureAwait(false);
            return IdentityResult.Success;
        }

        private static IdentityResult ValidatePassword(string password)
        {
            return password == null || password.Length < MinimumPasswordLength
                ? IdentityResult.Failed("Passwords must be at least " + MinimumPasswordLength + " characters.")
                : IdentityResult.Success;
        }

        /// <summary>
        /// Works without a UserTokenProvider. The real manager throws NotSupportedException when
        /// none is set.
        /// </summary>
        private async Task<string> GenerateTokenAsync(string purpose, string userId)
        {
            TUser user = await FindRequiredAsync(userId).ConfigureAwait(false);
            if (string.IsNullOrEmpty(user.SecurityStamp))
            {
                user.SecurityStamp = Guid.NewGuid().ToString();
                await _store.UpdateAsync(user).ConfigureAwait(false);
            }
            byte[] time = BitConverter.GetBytes(DateTime.UtcNow.Ticks);
            return Convert.ToBase64String(time.Concat(Sign(purpose, user, time)).ToArray());
        }

        private static bool IsTokenValid(string purpose, TUser user, string token)
        {
            byte[] data;
            try
            {
                data = Convert.FromBase64String(token ?? "");
            }
            catch (FormatException)
            {
                return false;
            }
            if (data.Length != 8 + 32 || string.IsNullOrEmpty(user.SecurityStamp))
            {
                return false;
            }
            byte[] time = data.Take(8).ToArray();
            TimeSpan age = DateTime.UtcNow - new DateTime(BitConverter.ToInt64(time, 0), DateTimeKind.Utc);
            if (age < TimeSpan.FromMinutes(-5) || age > TokenLifespan)
            {
                return false;
            }
            byte[] expected = Sign(purpose, user, time);
            int difference = 0;
            for (int i = 0; i < expected.Length; i++)
            {
                difference |= expected[i] ^ data[8 + i];
            }
            return difference == 0;
        }

        private static byte[] Sign(string purpose, TUser user, byte[] time)
        {
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(user.SecurityStamp)))
            {
                return hmac.ComputeHash(Encoding.UTF8.GetBytes(purpose + "|" + user.Id + "|" + Convert.ToBase64String(time)));
            }
        }
    }
}
