using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.EntityFramework;
using Xunit;
using Zenlelin.Domain.Core.Entities;
using Zenlelin.Domain.Core.Enumerations;
using Zenlelin.Domain.Core.ViewModels.LauncherViewModels;
using Zenlelin.Web.Data;

namespace Backend.Tests.Data
{
    public class LauncherFileAndUserTests
    {
        [Fact]
        public async Task LaunchersKeepTheirPathsMachineAndPosition()
        {
            var unitOfWork = Db.NewUnitOfWork();
            var launchers = unitOfWork.LaunchersRepository;
            int companyId = await Db.NewCompanyAsync();
            var owner = await Db.NewUserAsync(companyId);
            var (machine, _) = await Db.NewMachineAsync(unitOfWork, owner.Id);

            // A generic launcher has no machine, no user and an empty path list.
            var generic = await launchers.AddAsync(new Launcher { CompanyId = companyId, LauncherTitle = "Player", IsEnabled = true, Paths = new List<LauncherPath>() });
            var local = await launchers.AddAsync(new Launcher
            {
                CompanyId = companyId, LauncherTitle = "Kiosk", IsEnabled = true, MachinePhysicalAddress = machine.PhysicalAddress, UserId = owner.Id,
                Paths = new List<LauncherPath> { new LauncherPath { Path = @"C:\kiosk.exe" }, new LauncherPath { Path = @"D:\kiosk.exe" } }
            });
            // AddAsync returns the launcher with its machine loaded.
            Assert.Equal(machine.Title, local.Machine.Title);
            // Paths keep the order they were given.
            Assert.Equal(new[] { @"C:\kiosk.exe", @"D:\kiosk.exe" }, local.Paths.Select(p => p.Path));
            // Until positions are set, launchers list in creation order.
            Assert.Equal(new[] { generic.Id, local.Id }, (await launchers.GetAllAsync(companyId)).Select(l => l.Id));
            Assert.Equal(local.Id, (await launchers.GetLocalByCompanyAsync(companyId)).Single().Id);
            Assert.Equal(generic.Id, (await launchers.GetGenericByCompanyAsync(companyId)).Single().Id);
            Assert.Equal(local.Id, (await launchers.GetByMachineAsync(machine.PhysicalAddress)).Single().Id);

            local.Paths.RemoveAt(0);
            local.IsEnabled = false;
            // UpdateAsync replaces the whole path list, so the removed path is gone.
            var updated = await launchers.UpdateAsync(local);
            Assert.Equal(@"D:\kiosk.exe", updated.Paths.Single().Path);
            // A disabled launcher drops out of the local list.
            Assert.Empty(await launchers.GetLocalByCompanyAsync(companyId));
            // Only the local launcher gets a position, yet position 0 puts it ahead of the generic
            // one.
            await launchers.UpdatePositionsAsync(new List<LauncherPositionViewModel> { new LauncherPositionViewModel { Id = local.Id, Position = 0 } });
            Assert.Equal(new[] { local.Id, generic.Id }, (await launchers.GetAllAsync(companyId)).Select(l => l.Id));

            // Several ids go in one call.
            await launchers.DeleteAsync(new[] { generic.Id, local.Id });
            Assert.Empty(await launchers.GetAllAsync(companyId));
        }

        [Fact]
        public async Task FilesAreFoundByIdUserAndSharedFolderAndDeleted()
        {
            var files = Db.NewUnitOfWork().FilesRepository;
            var owner = await Db.NewUserAsync(await Db.NewCompanyAsync());
            // A unique folder keeps rows from other runs out of the results.
            string folder = @"\\share\" + Db.Unique("folder");
            // Dated a day back, so with a count of 1 the recent-files query must return the newer
            // file.
            var older = await files.AddAsync(new File { Id = Guid.NewGuid().ToString(), FileName = "old.mp4", Title = "Old", UserId = owner.Id, Duration = TimeSpan.FromSeconds(75), DateUpdated = DateTime.Now.AddDays(-1) });
            var newer = await files.AddAsync(new File { Id = Guid.NewGuid().ToString(), FileName = "new.pdf", Title = "New", UserId = owner.Id, Size = 2.5 });
            // Files in the shared folder have no user, so the owner's count stays at 2.
            await files.AddAsync(new File { Id = Guid.NewGuid().ToString(), FileName = "a.jpg", SharedDirectoryPath = folder });
            await files.AddAsync(new File { Id = Guid.NewGuid().ToString(), FileName = "b.jpg", SharedDirectoryPath = folder });

            Assert.Equal(TimeSpan.FromSeconds(75), (await files.GetOneAsync(older.Id)).Duration);
            Assert.Equal("new.pdf", (await files.GetFilePathAndNameByIdAsync(newer.Id)).FileName);
            Assert.Equal(2, (await files.GetFilesByUserAsync(owner.Id)).Count());
            Assert.Equal(newer.Id, (await files.GetRecentFilesByUserAsync(1, owner.Id)).Single().Id);
            // Files in a shared folder come back in name order.
            Assert.Equal(new[] { "a.jpg", "b.jpg" }, (await files.GetFilesBySharedDirectoryAsync(folder)).Select(f => f.FileName));

            var changed = new DateTime(2031, 1, 2, 3, 4, 5);
            await files.SetDateUpdatedAsync(folder, "a.jpg", changed);
            // The sync reader must see the date the async setter wrote.
            Assert.Equal(changed, files.GetFilesBySharedDirectory(folder).Single(f => f.FileName == "a.jpg").DateUpdated);
            await files.DeleteFileByNameAsync(folder, "a.jpg");
            Assert.Equal("b.jpg", (await files.GetFilesBySharedDirectoryAsync(folder)).Single().FileName);
            await files.DeleteFilesBySharedFolderAsync(folder);
            Assert.Empty(await files.GetFilesBySharedDirectoryAsync(folder));

            await files.DeleteAsync(new[] { older.Id });
            Assert.Null(await files.GetOneAsync(older.Id));
            // Returns the titles of the files it deletes. Only "New" is left once the older file
            // is gone.
            Assert.Equal(new[] { "New" }, await files.DeleteFilesAndSelectTitlesByUserAsync(owner.Id));
            Assert.Empty(await files.GetFilesByUserAsync(owner.Id));
        }

        [Fact]
        public async Task UsersAndRolesAreStoredThroughTheIdentityManagersAndReadByTheUserRepository()
        {
            var users = Db.NewUnitOfWork().UserRepository;
            var userManager = Db.NewUserManager();
            var roleManager = new RoleManager<IdentityRole>(new RoleStore<IdentityRole>(new ApplicationDbContext()));
            int companyId = await Db.NewCompanyAsync();
            // The roles must already exist. The role manager check confirms one of them.
            var admin = await Db.NewUserAsync(companyId, "Administrator");
            var editor = await Db.NewUserAsync(companyId, "Editor");

            Assert.Contains(roleManager.Roles.ToList(), r => r.Name == "Administrator");
            var stored = await userManager.FindByIdAsync(admin.Id);
            Assert.Equal(companyId, stored.CompanyId);
            // Only a hash is stored. FindAsync must accept the right password and reject a wrong
            // one.
            Assert.NotEqual("Secret-123", stored.PasswordHash);
            Assert.NotNull(await userManager.FindAsync(admin.UserName, "Secret-123"));
            Assert.Null(await userManager.FindAsync(admin.UserName, "wrong-123"));
            Assert.Equal(companyId, userManager.Users.Include(u => u.Company).FirstOrDefault(u => u.Id == editor.Id).CompanyId);
            Assert.Equal(2, (await userManager.Users.Where(u => u.CompanyId == companyId).ToListAsync()).Count);
            Assert.Equal(new[] { "Editor" }, await userManager.GetRolesAsync(editor.Id));

            Assert.True(await users.CheckUserIsAdmin(admin.Id));
            Assert.False(await users.CheckUserIsAdmin(editor.Id));
            Assert.Equal(new[] { admin.Id }, await users.GetUsersByRoleAsync((int)UserRole.Administrator, companyId, true));
            // Contains rather than Equal: this call takes no company, so admins from other tests
            // appear too.
            Assert.Contains(admin.Id, users.GetUsersByRole((int)UserRole.Administrator));
            Assert.Equal(new[] { "Administrator", "Editor" },
                (await users.GetUsersRolesAsync(new List<string> { admin.Id, editor.Id })).Select(r => r.RoleName).OrderBy(n => n));

            // The token is stored under the name "ci" and read back by its own id.
            var token = await users.AddUserApiTokenAsync(editor.Id, "ci", "hash");
            Assert.Equal("ci", (await users.GetUserApiTokenByIdAsync(token.Id)).Name);
            Assert.Single(await users.GetUserApiTokensAsync(editor.Id));
            await users.DeleteApiTokensAsync(token.Id);
            Assert.Empty(await users.GetUserApiTokensAsync(editor.Id));

            await users.AcceptLegalConsentAsync(editor.Id);
            // A fresh manager is needed because the first one already loaded this user, and its
            // context would hand back that tracked copy.
            Assert.True((await Db.NewUserManager().FindByIdAsync(editor.Id)).IsLegalConsentAccepted);
            await users.SetUserForceReloginAsync(editor.Id);
            // Forced relogin has just been set, so a check against a minute ago reports true.
            Assert.True(((Zenlelin.Web.Data.Repositories.UserRepository)users).CheckUserForRelogin(editor.Id, DateTime.UtcNow.AddMinutes(-1)));
            Assert.Equal(companyId, ((Zenlelin.Web.Data.Repositories.UserRepository)users).GetCompanyByUser(editor.Id));

            // Once the role is removed, the admin check must read false. It follows the stored
            // roles.
            Assert.True((await userManager.RemoveFromRolesAsync(admin.Id, "Administrator")).Succeeded);
            Assert.False(await users.CheckUserIsAdmin(admin.Id));
        }
    }
}
