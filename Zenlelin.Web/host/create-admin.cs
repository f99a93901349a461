// Run by create-admin.sh with Mono's csharp: what the installer's database action
// (CreateApplicationUser) does on a fresh database, the first company and its administrator, with
// the e-mail and password given in the environment, through the project's own UserManager.
using System.Data;
using Dapper;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.EntityFramework;
using MySqlConnector;
using Zenlelin.Domain.Core.Entities;
using Zenlelin.Domain.Core.Enumerations;
using Zenlelin.Web.Data;

var connectionString = Environment.GetEnvironmentVariable("CONNECTION");
var companyName = Environment.GetEnvironmentVariable("ADMIN_COMPANY");
var email = Environment.GetEnvironmentVariable("ADMIN_EMAIL");
var password = Environment.GetEnvironmentVariable("ADMIN_PASSWORD");
int companyId;
using (var connection = new MySqlConnection(connectionString))
{
    companyId = connection.QuerySingle<int>("usp_Create_Company", new { CompanyName = companyName }, commandType: CommandType.StoredProcedure);
}

var user = new ApplicationUser
{
    DateRegistered = DateTime.Now,
    Email = email,
    CompanyId = companyId,
    UserName = email,
    EmailConfirmed = true,
    IsMainDashboardAllowed = true,
    LastReloginAffectingUpdate = DateTime.Now,
    ShouldPasswordExpire = false,
    LastPasswordUpdateDate = DateTime.Now,
    LastLoginDate = DateTime.Now,
    IsActive = true,
    AccountStatus = AccountStatus.Enabled,
    Id = Guid.NewGuid().ToString(),
    ShouldAcceptLegalConsent = false
};
var manager = new UserManager<ApplicationUser>(new UserStore<ApplicationUser>(new ApplicationDbContext(connectionString)));
// The user name is the e-mail address, as the installer's is.
var validator = new UserValidator<ApplicationUser>(manager) { AllowOnlyAlphanumericUserNames = false, RequireUniqueEmail = true };
manager.UserValidator = validator;
var created = manager.CreateAsync(user, password).GetAwaiter().GetResult();
if (!created.Succeeded)
{
    throw new InvalidOperationException(string.Join("; ", created.Errors));
}
var added = manager.AddToRoleAsync(user.Id, "Administrator").GetAwaiter().GetResult();
Console.WriteLine("Administrator " + email + " created in company " + companyId);
