using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Backend.Tests.Data;
using Microsoft.AspNet.SignalR.Client;
using Microsoft.AspNet.SignalR.Client.Transports;
using Newtonsoft.Json.Linq;
using Xunit;
using Zenlelin.Domain.Core.Entities;

namespace Backend.Tests.Web
{
    /// <summary>
    /// The service routes (api/{Controller}/{MethodName}) of the running back end, as a signed-in
    /// administrator calls them.
    /// </summary>
    public class ServiceRoutesTests
    {
        private static readonly string Url = Environment.GetEnvironmentVariable("ZENLELIN_URL") ?? "http://127.0.0.1:8080";
        private static readonly HttpClient Http = new HttpClient { BaseAddress = new Uri(Url) };

        private static async Task<JObject> SignInAsync(string endpoint, string userName, string password = "Secret-123")
        {
            var response = await Http.PostAsync(endpoint, new FormUrlEncodedContent(new Dictionary<string, string>
            {
                { "grant_type", "password" }, { "username", userName }, { "password", password }
            }));
            return JObject.Parse(await response.Content.ReadAsStringAsync());
        }

        private static async Task<(HttpStatusCode Status, JToken Body)> CallAsync(string token, string path, object body = null)
        {
            var request = new HttpRequestMessage(body == null ? HttpMethod.Get : HttpMethod.Post, path);
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            if (body != null)
            {
                request.Content = new StringContent(JToken.FromObject(body).ToString(), Encoding.UTF8, "application/json");
            }
            var response = await Http.SendAsync(request);
            var text = await response.Content.ReadAsStringAsync();
            return (response.StatusCode, text.Length == 0 ? null : JToken.Parse(text));
        }

        [Fact]
        public async Task ChangedPasswordSignsInAndTheOldOneNoLonger()
        {
            var user = await Db.NewUserAsync(await Db.NewCompanyAsync(), "Administrator");
            var token = (string)(await SignInAsync("token", user.UserName))["access_token"];
            // The call ends in the change e-mail, which has no mail service here; the password is stored before it.
            await CallAsync(token, "api/Account/ChangePassword", new { OldPassword = "Secret-123", NewPassword = "Changed-456" });
            Assert.NotNull((await SignInAsync("token", user.UserName, "Changed-456"))["access_token"]);
            Assert.Equal("unknown_user", (string)(await SignInAsync("token", user.UserName))["error"]);
        }

        [Fact]
        public async Task UserIsRegisteredDisabledAndEnabledAgain()
        {
            var admin = await Db.NewUserAsync(await Db.NewCompanyAsync(), "Administrator");
            var token = (string)(await SignInAsync("token", admin.UserName))["access_token"];
            var email = Db.Unique("mail") + "@example.org";
            await CallAsync(token, "api/Account/Register", new
            {
                Email = email, Password = "Secret-123", Roles = new[] { "Editor" }, EmailConfirmed = true, AvailableScreenKeys = new object[0],
                AvailableMachines = new string[0], AvailableCategories = new int[0], SharedPlaylistsIds = new int[0], SharedMonitorTagsIds = new int[0], UserIdsSharedAllPlaylists = new string[0]
            });
            var users = (await CallAsync(token, "api/Account/GetUserDisplayModelsByCompany")).Body;
            var id = (string)users.Single(u => (string)u["Email"] == email)["Id"];

            Assert.Equal(HttpStatusCode.OK, (await CallAsync(token, "api/Account/ChangeStatus", new { Id = id, AccountStatus = 0 })).Status);
            Assert.Equal("disabled_account", (string)(await SignInAsync("token", email))["error"]);
            Assert.Equal(HttpStatusCode.OK, (await CallAsync(token, "api/Account/ChangeStatus", new { Id = id, AccountStatus = 1 })).Status);
            Assert.NotNull((await SignInAsync("token", email))["access_token"]);
        }

        [Fact]
        public async Task TagCategoryPlaylistAndScheduleAreListedBackAndAnOverlapIsTheServicesError()
        {
            var admin = await Db.NewUserAsync(await Db.NewCompanyAsync(), "Administrator");
            var (machine, monitor) = await Db.NewMachineAsync(Db.NewUnitOfWork(), admin.Id, "7");
            var token = (string)(await SignInAsync("token", admin.UserName))["access_token"];

            await CallAsync(token, "api/MonitorTag/CreateMonitorTag", new { Title = "Lobby", IsShared = false });
            await CallAsync(token, "api/DeviceCategories/CreateCategory", new { Name = "Halls", Color = "#00ff00" });
            var items = new[] { new { PlaylistItemType = 2, PlaylistItemTitle = "News", Position = 0 }, new { PlaylistItemType = 2, PlaylistItemTitle = "Weather", Position = 1 } };
            var playlist = (await CallAsync(token, "api/Playlist/AddPlaylist", new { PlaylistTitle = "Morning", PlaylistItems = items })).Body;
            var schedule = new { MachinePhysicalAddress = machine.PhysicalAddress, MonitorHandler = "7", PlaylistId = (int)playlist["Id"], ScheduleType = 1, StartTime = "09:00:00", EndTime = "10:00:00" };
            Assert.Equal(HttpStatusCode.OK, (await CallAsync(token, "api/Schedule/AddSchedule", schedule)).Status);

            Assert.Equal("Lobby", (string)(await CallAsync(token, "api/MonitorTag/GetAllMonitorTagsByUser")).Body.Single()["Title"]);
            Assert.Equal("Halls", (string)(await CallAsync(token, "api/DeviceCategories/GetAllCategoriesByCurrentUser")).Body.Single()["Name"]);
            Assert.Equal(2, (await CallAsync(token, "api/Playlist/GetUserPlaylists")).Body.Single()["OwnedPlaylists"].Single()["PlaylistItems"].Count());
            Assert.Equal((int)playlist["Id"], (int)(await CallAsync(token, "api/Schedule/GetSchedulesByMachine?physicalAddress=" + machine.PhysicalAddress)).Body.Single()["PlaylistId"]);
            var overlap = await CallAsync(token, "api/Schedule/AddSchedule", schedule);
            Assert.Equal(HttpStatusCode.BadRequest, overlap.Status);
            Assert.Contains("overlaps", (string)overlap.Body["Message"]);
        }

        private static async Task<(HubConnection Connection, Task<JObject> Received)> ConnectAgentAsync(ApplicationUser admin, string mac, string command = "HandlePlaylist")
        {
            var connection = new HubConnection(Url + "/signalr", new Dictionary<string, string> { { "access_token", (string)(await SignInAsync("desktopToken", admin.UserName))["access_token"] } });
            var hub = connection.CreateHubProxy("GatewayHub");
            var received = new TaskCompletionSource<JObject>();
            hub.On<JObject>(command, package => received.TrySetResult(package));
            await connection.Start(new LongPollingTransport());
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

            var token = (string)(await SignInAsync("token", admin.UserName))["access_token"];
            Assert.Equal(HttpStatusCode.OK, (await CallAsync(token, "api/Player/PlayForward", new { MachinePhysicalAddress = mac, MonitorHandler = "7" })).Status);

            Assert.Same(received, await Task.WhenAny(received, Task.Delay(15000)));
            Assert.Equal("7", (string)received.Result["ScreenId"]);
            connection.Stop();
        }

        [Fact]
        public async Task PlaylistAssignedAndPlayedReachesTheAgentAsHandlePlaylist()
        {
            var admin = await Db.NewUserAsync(await Db.NewCompanyAsync(), "Administrator");
            var mac = Db.NewMac();
            var (connection, received) = await ConnectAgentAsync(admin, mac);
            var token = (string)(await SignInAsync("token", admin.UserName))["access_token"];
            var playlist = (await CallAsync(token, "api/Playlist/AddPlaylist", new { PlaylistTitle = "Lobby loop", PlaylistItems = new object[0] })).Body;

            var assignment = new { IdPlaylist = (int)playlist["Id"], MonitorKeys = new[] { new { MachinePhysicalAddress = mac, MonitorHandler = "7" } } };
            Assert.Equal(HttpStatusCode.OK, (await CallAsync(token, "api/Monitor/AssignPlaylistToMonitorsAndPlay", assignment)).Status);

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
            var token = (string)(await SignInAsync("token", admin.UserName))["access_token"];

            var resolution = new { MachinePhysicalAddress = mac, MonitorHandler = "7", ImageResolutionWidth = 320, ImageResolutionHeight = 180 };
            Assert.Equal(HttpStatusCode.OK, (await CallAsync(token, "api/Monitor/ChangeImageResolution", resolution)).Status);

            Assert.Same(received, await Task.WhenAny(received, Task.Delay(15000)));
            Assert.Equal(320, (int)received.Result["ImageResolutionWidth"]);
            connection.Stop();
        }
    }
}
