using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Backend.Tests.Data;
using Microsoft.AspNet.SignalR.Client;
using Newtonsoft.Json.Linq;
using Xunit;
using Zenlelin.Domain.Core.Entities;
using static Backend.Tests.Web.BackEnd;

namespace Backend.Tests.Web
{
    /// <summary>
    /// The service routes (api/{Controller}/{MethodName}) of the running back end, as a signed-in
    /// administrator calls them.
    /// </summary>
    public class ServiceRoutesTests
    {
        [Fact]
        public async Task ChangedPasswordSignsInAndTheOldOneNoLonger()
        {
            var user = await Db.NewUserAsync(await Db.NewCompanyAsync(), "Administrator");
            var token = await TokenAsync("token", user);
            // The call ends in the change e-mail, which has no mail service here; the password is stored before it.
            await CallAsync("api/Account/ChangePassword", token, new { OldPassword = "Secret-123", NewPassword = "Changed-456" });
            Assert.NotNull(JObject.Parse(await SignInAsync("token", user.UserName, "Changed-456"))["access_token"]);
            Assert.Equal("unknown_user", (string)JObject.Parse(await SignInAsync("token", user.UserName))["error"]);
        }

        [Fact]
        public async Task RefusedNewPasswordKeepsThePasswordsDate()
        {
            var user = await Db.NewUserAsync(await Db.NewCompanyAsync(), "Administrator");
            var token = await TokenAsync("token", user);
            await SetPasswordDateAsync(user.Id, DateTime.Today.AddDays(-1), false);

            Assert.Equal(HttpStatusCode.BadRequest, (await CallAsync("api/Account/ChangePassword", token, new { OldPassword = "Secret-123", NewPassword = "abc" })).Status);
            Assert.Equal(DateTime.Today.AddDays(-1), (await Db.NewUserManager().FindByIdAsync(user.Id)).LastPasswordUpdateDate);
        }

        [Fact]
        public async Task RefusedNewPasswordLeavesAnExpiredPasswordExpired()
        {
            var user = await Db.NewUserAsync(await Db.NewCompanyAsync());
            await SetPasswordDateAsync(user.Id, DateTime.Today.AddDays(-100), true);

            Assert.Equal(HttpStatusCode.BadRequest, (await CallAsync("api/Account/ChangeExpiredPassword", null, new { Email = user.UserName, OldPassword = "Secret-123", NewPassword = "abc" })).Status);
            Assert.Equal("password_expired", (string)JObject.Parse(await SignInAsync("token", user.UserName))["error"]);
        }

        private static async Task SetPasswordDateAsync(string userId, DateTime lastPasswordUpdateDate, bool shouldPasswordExpire)
        {
            var userManager = Db.NewUserManager();
            var user = await userManager.FindByIdAsync(userId);
            user.LastPasswordUpdateDate = lastPasswordUpdateDate;
            user.ShouldPasswordExpire = shouldPasswordExpire;
            await userManager.UpdateAsync(user);
        }

        [Fact]
        public async Task ForgotPasswordGoesPastTheWebLinkToTheMailStep()
        {
            var user = await Db.NewUserAsync(await Db.NewCompanyAsync());
            var request = new HttpRequestMessage(HttpMethod.Post, "api/Account/ForgotPassword") { Content = Json(new { user.Email }) };
            request.Headers.Referrer = new Uri(Url + "/");
            // The mail step has no mail service here; its own error is the answer.
            Assert.Contains("SendEmailAsync", await (await Http.SendAsync(request)).Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task UserIsRegisteredDisabledAndEnabledAgain()
        {
            var admin = await Db.NewUserAsync(await Db.NewCompanyAsync(), "Administrator");
            var token = await TokenAsync("token", admin);
            var email = Db.Unique("mail") + "@example.org";
            await CallAsync("api/Account/Register", token, new
            {
                Email = email, Password = "Secret-123", Roles = new[] { "Editor" }, EmailConfirmed = true, AvailableScreenKeys = new object[0],
                AvailableMachines = new string[0], AvailableCategories = new int[0], SharedPlaylistsIds = new int[0], SharedMonitorTagsIds = new int[0], UserIdsSharedAllPlaylists = new string[0]
            });
            var users = (await CallAsync("api/Account/GetUserDisplayModelsByCompany", token)).Body;
            var id = (string)users.Single(u => (string)u["Email"] == email)["Id"];

            Assert.Equal(HttpStatusCode.OK, (await CallAsync("api/Account/ChangeStatus", token, new { Id = id, AccountStatus = 0 })).Status);
            Assert.Equal("disabled_account", (string)JObject.Parse(await SignInAsync("token", email))["error"]);
            Assert.Equal(HttpStatusCode.OK, (await CallAsync("api/Account/ChangeStatus", token, new { Id = id, AccountStatus = 1 })).Status);
            Assert.NotNull(JObject.Parse(await SignInAsync("token", email))["access_token"]);
        }

        [Fact]
        public async Task TagCategoryPlaylistAndScheduleAreListedBackAndAnOverlapIsTheServicesError()
        {
            var admin = await Db.NewUserAsync(await Db.NewCompanyAsync(), "Administrator");
            var (machine, monitor) = await Db.NewMachineAsync(Db.NewUnitOfWork(), admin.Id, "7");
            var token = await TokenAsync("token", admin);

            await CallAsync("api/MonitorTag/CreateMonitorTag", token, new { Title = "Lobby", IsShared = false });
            await CallAsync("api/DeviceCategories/CreateCategory", token, new { Name = "Halls", Color = "#00ff00" });
            var items = new[] { new { PlaylistItemType = 2, PlaylistItemTitle = "News", Position = 0 }, new { PlaylistItemType = 2, PlaylistItemTitle = "Weather", Position = 1 } };
            var playlist = (await CallAsync("api/Playlist/AddPlaylist", token, new { PlaylistTitle = "Morning", PlaylistItems = items })).Body;
            var schedule = new { MachinePhysicalAddress = machine.PhysicalAddress, MonitorHandler = "7", PlaylistId = (int)playlist["Id"], ScheduleType = 1, StartTime = "09:00:00", EndTime = "10:00:00" };
            Assert.Equal(HttpStatusCode.OK, (await CallAsync("api/Schedule/AddSchedule", token, schedule)).Status);

            Assert.Equal("Lobby", (string)(await CallAsync("api/MonitorTag/GetAllMonitorTagsByUser", token)).Body.Single()["Title"]);
            Assert.Equal("Halls", (string)(await CallAsync("api/DeviceCategories/GetAllCategoriesByCurrentUser", token)).Body.Single()["Name"]);
            Assert.Equal(2, (await CallAsync("api/Playlist/GetUserPlaylists", token)).Body.Single()["OwnedPlaylists"].Single()["PlaylistItems"].Count());
            Assert.Equal((int)playlist["Id"], (int)(await CallAsync("api/Schedule/GetSchedulesByMachine?physicalAddress=" + machine.PhysicalAddress, token)).Body.Single()["PlaylistId"]);
            var overlap = await CallAsync("api/Schedule/AddSchedule", token, schedule);
            Assert.Equal(HttpStatusCode.BadRequest, overlap.Status);
            Assert.Contains("overlaps", (string)overlap.Body["Message"]);

            var editor = await Db.NewUserAsync(admin.CompanyId, "Editor");
            await CallAsync("api/MonitorTag/CreateMonitorTag", token, new { Title = "Hall", IsShared = true, UsersWhoHaveAccessIds = new[] { editor.Id } });
            var byUsers = (await CallAsync("api/MonitorTag/GetAllMonitorTagsGroupedByUsers", token)).Body;
            Assert.Equal(new[] { "Hall" }, byUsers.Single(u => (string)u["User"]["Id"] == editor.Id)["SharedMonitorTags"].Select(t => (string)t["Title"]));
            Assert.Empty(byUsers.Single(u => (string)u["User"]["Id"] == admin.Id)["SharedMonitorTags"]);
        }

        [Fact]
        public async Task DeletedPlaylistTakesItsFileFromTheServersFilesFolder()
        {
            var unitOfWork = Db.NewUnitOfWork();
            var owner = await Db.NewUserAsync(await Db.NewCompanyAsync(), "Administrator");
            int playlistId = await Db.NewPlaylistAsync(unitOfWork, owner);
            var title = Db.Unique("clip") + ".png";
            // The application's Files folder is Web.Server/Files of the layout the back end is served from.
            var path = System.IO.Path.Combine(System.IO.Directory.CreateDirectory(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../Zenlelin.Web/Files")).FullName, title);
            System.IO.File.WriteAllBytes(path, new byte[] { 1 });
            var file = await unitOfWork.FilesRepository.AddAsync(new File { Id = Guid.NewGuid().ToString(), FileName = title, Title = title, UserId = owner.Id });
            int itemId = await unitOfWork.PlaylistItemsRepository.AddAsync(new PlaylistItem { PlaylistId = playlistId, PlaylistItemType = 1, PlaylistItemTitle = "Image", Position = 1 });
            await unitOfWork.PlaylistItemLinksRepository.AddAsync(new PlaylistItemLink { PlaylistItemId = itemId, IsFile = true, FileId = file.Id, Link = title });

            Assert.Equal(HttpStatusCode.OK, (await CallAsync("api/Playlist/DeletePlaylist?id=" + playlistId, await TokenAsync("token", owner), new { })).Status);
            Assert.False(System.IO.File.Exists(path));
            Assert.Empty((await CallAsync("api/Playlist/GetUserPlaylists", await TokenAsync("token", owner))).Body.Single()["OwnedPlaylists"]);
        }

        [Fact]
        public async Task PlaylistItemWithoutLinksIsUpdated()
        {
            var admin = await Db.NewUserAsync(await Db.NewCompanyAsync(), "Administrator");
            var token = await TokenAsync("token", admin);
            var playlist = (await CallAsync("api/Playlist/AddPlaylist", token, new { PlaylistTitle = "Morning", PlaylistItems = new[] { new { PlaylistItemType = 2, PlaylistItemTitle = "News" } } })).Body;

            var update = new { Id = (int)playlist["Id"], PlaylistTitle = "Evening", PlaylistItems = new[] { new { PlaylistItemType = 2, PlaylistItemTitle = "Weather" } } };
            Assert.Equal(HttpStatusCode.OK, (await CallAsync("api/Playlist/UpdatePlaylist", token, update)).Status);
            Assert.Equal("Weather", (string)(await CallAsync("api/Playlist/GetUserPlaylists", token)).Body.Single()["OwnedPlaylists"].Single()["PlaylistItems"].Single()["PlaylistItemTitle"]);
        }

        [Fact]
        public async Task DailyScheduleComesBackByDateOnEveryDayAndWeeklyOnlyOnItsDay()
        {
            var admin = await Db.NewUserAsync(await Db.NewCompanyAsync(), "Administrator");
            var (machine, monitor) = await Db.NewMachineAsync(Db.NewUnitOfWork(), admin.Id);
            var token = await TokenAsync("token", admin);
            var playlist = (await CallAsync("api/Playlist/AddPlaylist", token, new { PlaylistTitle = "Morning", PlaylistItems = new object[0] })).Body;
            var screen = new { MachinePhysicalAddress = machine.PhysicalAddress, MonitorHandler = "1", PlaylistId = (int)playlist["Id"] };
            await CallAsync("api/Schedule/AddSchedule", token, new { screen.MachinePhysicalAddress, screen.MonitorHandler, screen.PlaylistId, ScheduleType = 1, StartTime = "09:00:00", EndTime = "10:00:00" });
            await CallAsync("api/Schedule/AddSchedule", token, new { screen.MachinePhysicalAddress, screen.MonitorHandler, screen.PlaylistId, ScheduleType = 2, Monday = true, StartTime = "11:00:00", EndTime = "12:00:00" });

            // 10 June 2030 is a Monday, the 11th a Tuesday.
            async Task<IEnumerable<int>> TypesByDate(string date) => (await CallAsync("api/Schedule/GetAllSchedulesByDate?date=" + date, token)).Body
                .Where(x => (string)x["MachinePhysicalAddress"] == machine.PhysicalAddress).Select(x => (int)x["ScheduleType"]);
            Assert.Equal(new[] { 1, 2 }, await TypesByDate("2030-06-10"));
            Assert.Equal(new[] { 1 }, await TypesByDate("2030-06-11"));
            var timeline = (await CallAsync("api/Schedule/GetByTimelineRequest?Date=2030-06-10&MonitorKeys[0].MonitorHandler=1&MonitorKeys[0].MachinePhysicalAddress=" + machine.PhysicalAddress, token)).Body;
            Assert.Equal(new[] { 1, 2 }, timeline["TimelineRequestItems"].Single()["ScheduleItems"].Select(x => (int)x["ScheduleType"]));
        }

        [Fact]
        public async Task DayCalendarAnswersTodayWithTheScreensSchedules()
        {
            var admin = await Db.NewUserAsync(await Db.NewCompanyAsync(), "Administrator");
            var (machine, monitor) = await Db.NewMachineAsync(Db.NewUnitOfWork(), admin.Id);
            var token = await TokenAsync("token", admin);
            var playlist = (await CallAsync("api/Playlist/AddPlaylist", token, new { PlaylistTitle = "Morning", PlaylistItems = new object[0] })).Body;
            await CallAsync("api/Schedule/AddSchedule", token, new { MachinePhysicalAddress = machine.PhysicalAddress, MonitorHandler = "1", PlaylistId = (int)playlist["Id"], ScheduleType = 1, StartTime = "09:00:00", EndTime = "10:00:00" });

            var day = (await CallAsync("api/Schedule/GetScheduleByScheduleRequest?ScheduleCalendarMode=1&MonitorKeys[0].MonitorHandler=1&MonitorKeys[0].MachinePhysicalAddress=" + machine.PhysicalAddress, token)).Body;
            var today = day["ScheduleRequestItems"].Single();
            Assert.Equal(DateTime.Now.Date, ((DateTime)today["Date"]).Date);
            Assert.Equal((int)playlist["Id"], (int)today["MonitorSchedulesItems"].Single()["ScheduleItems"].Single()["PlaylistId"]);
        }

        [Fact]
        public async Task VlcLauncherWithoutFeaturesAnswersStretchToFitAndItsExecutableNameReachesTheSyncPackage()
        {
            var admin = await Db.NewUserAsync(await Db.NewCompanyAsync(), "Administrator");
            var (machine, monitor) = await Db.NewMachineAsync(Db.NewUnitOfWork(), admin.Id);
            var token = await TokenAsync("token", admin);
            var launcher = (await CallAsync("api/Launcher/SetLauncher", token, new { LauncherTitle = "VLC", IsEnabled = true, Paths = new[] { new { Path = @"C:\Program Files\VideoLAN\VLC\vlc.exe" } } })).Body;
            var features = (await CallAsync("api/Launcher/GetLauncherFeaturesByLauncherId?playlistItemId=0&launcherId=" + launcher["Id"], token)).Body;
            Assert.Equal("Strech_To_Fit", (string)features.Single()["FeatureKey"]);

            var item = new { PlaylistItemType = 2, PlaylistItemTitle = "Clip", LauncherId = (int)launcher["Id"], PlaylistItemLinks = new[] { new { Link = "http://127.0.0.1/clip.mp4" } } };
            var playlist = (await CallAsync("api/Playlist/AddPlaylist", token, new { PlaylistTitle = "Video", PlaylistItems = new[] { item } })).Body;
            await CallAsync("api/Schedule/AddSchedule", token, new { MachinePhysicalAddress = machine.PhysicalAddress, MonitorHandler = "1", PlaylistId = (int)playlist["Id"], ScheduleType = 1, StartTime = "09:00:00", EndTime = "10:00:00" });
            var package = (await CallAsync("api/Machine/GetSynchDataAsync/" + machine.PhysicalAddress, await TokenAsync("desktopToken", admin))).Body;
            Assert.Equal("vlc.exe", (string)package["ActiveSchedules"].Single()["Playlist"]["PlaylistItems"].Single()["Launcher"]["ExecutableName"]);
        }

        private static async Task<(HubConnection Connection, Task<JObject> Received)> ConnectAgentAsync(ApplicationUser admin, string mac, string command = "HandlePlaylist")
        {
            var (connection, hub) = await ConnectAsync(await TokenAsync("desktopToken", admin));
            var received = new TaskCompletionSource<JObject>();
            hub.On<JObject>(command, package => received.TrySetResult(package));
            await hub.Invoke("RegisterToDesktopMachineGroup", new Machine
            {
                PhysicalAddress = mac, Title = "Lobby", Version = "v 1.0", HostName = "host", IpAddress = "127.0.0.1",
                Monitors = new List<Monitor> { new Monitor { MachinePhysicalAddress = mac, MonitorHandler = "7", MonitorTitle = "Screen 7", ScreenUniqueId = Db.Unique("screen") } }
            });
            return (connection, received.Task);
        }

        [Fact]
        public async Task PlayerCommandReachesTheMachinesSignalRGroup()
        {
            var admin = await Db.NewUserAsync(await Db.NewCompanyAsync(), "Administrator");
            var mac = Db.NewMac();
            var (connection, received) = await ConnectAgentAsync(admin, mac);

            var token = await TokenAsync("token", admin);
            Assert.Equal(HttpStatusCode.OK, (await CallAsync("api/Player/PlayForward", token, new { MachinePhysicalAddress = mac, MonitorHandler = "7" })).Status);

            Assert.Same(received, await Task.WhenAny(received, Task.Delay(15000)));
            Assert.Equal("7", (string)received.Result["ScreenId"]);
            connection.Stop();
        }

        [Fact]
        public async Task RefreshOfAScreenWithoutPlaylistIsRefusedAsNotFound()
        {
            var admin = await Db.NewUserAsync(await Db.NewCompanyAsync(), "Administrator");
            var (machine, _) = await Db.NewMachineAsync(Db.NewUnitOfWork(), admin.Id);

            var refresh = await CallAsync("api/Player/RefreshContent", await TokenAsync("token", admin), new { MachinePhysicalAddress = machine.PhysicalAddress, MonitorHandler = "1" });
            Assert.Equal(HttpStatusCode.BadRequest, refresh.Status);
        }

        [Fact]
        public async Task PlaylistIsAssignedToTheScreensPastOneOfAnotherPlatform()
        {
            var unitOfWork = Db.NewUnitOfWork();
            var admin = await Db.NewUserAsync(await Db.NewCompanyAsync(), "Administrator");
            var android = new Machine { PhysicalAddress = Db.NewMac(), Title = Db.Unique("machine"), Version = "1.0", UserId = admin.Id, HostName = "host", IsAndroid = true };
            await unitOfWork.MachinesRepository.RefreshAsync(android);
            await Db.NewMonitorAsync(unitOfWork, android, "1");
            var (machine, _) = await Db.NewMachineAsync(unitOfWork, admin.Id);
            var token = await TokenAsync("token", admin);
            var playlist = (await CallAsync("api/Playlist/AddPlaylist", token, new { PlaylistTitle = "Lobby loop", PlaylistItems = new object[0] })).Body;

            var assignment = new { IdPlaylist = (int)playlist["Id"], MonitorKeys = new[] { new { MachinePhysicalAddress = android.PhysicalAddress, MonitorHandler = "1" }, new { MachinePhysicalAddress = machine.PhysicalAddress, MonitorHandler = "1" } } };
            Assert.Equal(HttpStatusCode.OK, (await CallAsync("api/Monitor/AssignPlaylistToMonitors", token, assignment)).Status);
            Assert.Equal((int)playlist["Id"], (await unitOfWork.MonitorsRepository.GetOneAsync("1", machine.PhysicalAddress)).AssignedPlaylist?.Id);
        }

        [Fact]
        public async Task PlaylistAssignedAndPlayedReachesTheAgentAsHandlePlaylist()
        {
            var admin = await Db.NewUserAsync(await Db.NewCompanyAsync(), "Administrator");
            var mac = Db.NewMac();
            var (connection, received) = await ConnectAgentAsync(admin, mac);
            var token = await TokenAsync("token", admin);
            var playlist = (await CallAsync("api/Playlist/AddPlaylist", token, new { PlaylistTitle = "Lobby loop", PlaylistItems = new object[0] })).Body;

            var assignment = new { IdPlaylist = (int)playlist["Id"], MonitorKeys = new[] { new { MachinePhysicalAddress = mac, MonitorHandler = "7" } } };
            Assert.Equal(HttpStatusCode.OK, (await CallAsync("api/Monitor/AssignPlaylistToMonitorsAndPlay", token, assignment)).Status);

            Assert.Same(received, await Task.WhenAny(received, Task.Delay(15000)));
            Assert.Equal((int)playlist["Id"], (int)received.Result["Playlist"]["Id"]);
            connection.Stop();
        }

        [Fact]
        public async Task ImageResolutionChangeReachesTheAgent()
        {
            var admin = await Db.NewUserAsync(await Db.NewCompanyAsync(), "Administrator");
            var mac = Db.NewMac();
            var (connection, received) = await ConnectAgentAsync(admin, mac, "ChangeScreenImageResolution");
            var token = await TokenAsync("token", admin);

            var resolution = new { MachinePhysicalAddress = mac, MonitorHandler = "7", ImageResolutionWidth = 320, ImageResolutionHeight = 180 };
            Assert.Equal(HttpStatusCode.OK, (await CallAsync("api/Monitor/ChangeImageResolution", token, resolution)).Status);

            Assert.Same(received, await Task.WhenAny(received, Task.Delay(15000)));
            Assert.Equal(320, (int)received.Result["ImageResolutionWidth"]);
            connection.Stop();
        }
    }
}
