using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Backend.Tests.Data;
using Microsoft.AspNet.SignalR.Client;
using Newtonsoft.Json.Linq;
using Xunit;
using Zenlelin.Common.Domain.Models.RealTimeInteraction;
using Zenlelin.Domain.Core.Entities;
using static Backend.Tests.Web.BackEnd;

namespace Backend.Tests.Web
{
    /// <summary>
    /// The back end as its clients reach it: started by Zenlelin.Web/host/start.sh (nginx and
    /// fastcgi-mono-server4, at ZENLELIN_URL or http://127.0.0.1:8080), the agent's own SignalR client.
    /// </summary>
    public class BackEndTests
    {
        [Fact]
        public async Task DesktopTokenIsGivenForThePasswordAndRefusedWithTheAgentsErrorShape()
        {
            var user = await Db.NewUserAsync(await Db.NewCompanyAsync(), "Administrator");

            Assert.False(string.IsNullOrEmpty(await TokenAsync("desktopToken", user)));
            Assert.Equal("{\"error\":\"unknown_user\"}", await SignInAsync("desktopToken", user.UserName, "wrong-password"));
        }

        [Fact]
        public async Task MachineRegisteredThroughTheHubIsSynchronizedWithItsMonitors()
        {
            var user = await Db.NewUserAsync(await Db.NewCompanyAsync(), "Administrator");
            var token = await TokenAsync("desktopToken", user);
            var mac = Db.NewMac();
            var (connection, hub) = await ConnectAsync(token);
            await hub.Invoke("RegisterToDesktopMachineGroup", new Machine
            {
                PhysicalAddress = mac, Title = "Lobby", Version = "v 1.0", HostName = "host", IpAddress = "127.0.0.1",
                Monitors = new List<Monitor> { new Monitor { MachinePhysicalAddress = mac, MonitorHandler = "7", MonitorTitle = "Screen 7", ScreenUniqueId = Db.Unique("screen") } }
            });
            connection.Stop();
            var unitOfWork = Db.NewUnitOfWork();
            int playlistId = await Db.NewPlaylistAsync(unitOfWork, user);
            await unitOfWork.MonitorsRepository.AssignPlaylistAsync("7", mac, playlistId);
            await unitOfWork.SchedulesRepository.AddAsync(new Schedule { MonitorHandler = "7", MachinePhysicalAddress = mac, PlaylistId = playlistId, On = true,
                StartTime = TimeSpan.FromHours(9), EndTime = TimeSpan.FromHours(17), StartDate = DateTime.Today, EndDate = DateTime.Today.AddDays(1) });

            var response = await SendAsync(HttpMethod.Get, "api/Machine/GetSynchDataAsync/" + mac, token);
            Assert.True(response.IsSuccessStatusCode, await response.Content.ReadAsStringAsync());
            var synch = JToken.Parse(await response.Content.ReadAsStringAsync());
            Assert.Equal("7", (string)synch["MonitorProfiles"][0]["MonitorHandler"]);
            Assert.Equal("127.0.0.1", (string)synch["MonitorProfiles"][0]["Machine"]["IpAddress"]);
            Assert.Equal(playlistId, (int)synch["MonitorProfiles"][0]["AssignedPlaylist"]["Id"]);
            Assert.Equal(playlistId, (int)synch["ActiveSchedules"][0]["Playlist"]["Id"]);
        }

        [Fact]
        public async Task ServicePushThroughTheHubContextReachesTheSignedInWebUser()
        {
            var user = await Db.NewUserAsync(await Db.NewCompanyAsync(), "Administrator");
            var (connection, hub) = await ConnectAsync(await TokenAsync("token", user));
            var received = new TaskCompletionSource<string>();
            hub.On<string>("InfoNotification", message => received.TrySetResult(message));

            var notification = new Notification { UserId = user.Id, Message = "hello" };
            Assert.True((await SendAsync(HttpMethod.Post, "api/Machine/notify-user-with-info", await TokenAsync("desktopToken", user), Json(notification))).IsSuccessStatusCode);

            Assert.Same(received.Task, await Task.WhenAny(received.Task, Task.Delay(15000)));
            Assert.Equal("hello", received.Task.Result);
            connection.Stop();
        }

        [Fact]
        public async Task DesktopSignInAsksTheTwoFactorCodeAndItsRefreshTokenRenewsIt()
        {
            var user = await Db.NewUserAsync(await Db.NewCompanyAsync());
            user.TwoFactorEnabled = true;
            await Db.NewUserManager().UpdateAsync(user);
            Assert.Equal("invalid_code", (string)JObject.Parse(await SignInAsync("desktopToken", user.UserName))["error"]);

            var code = new OtpNet.Totp(System.Text.Encoding.UTF8.GetBytes(user.Id)).ComputeTotp();
            var form = new Dictionary<string, string> { { "grant_type", "password" }, { "username", user.UserName }, { "password", "Secret-123" }, { "code_digit", code } };
            var signedIn = JObject.Parse(await (await Http.PostAsync("desktopToken", new FormUrlEncodedContent(form))).Content.ReadAsStringAsync());
            var refresh = new Dictionary<string, string> { { "grant_type", "refresh_token" }, { "refresh_token", (string)signedIn["refresh_token"] } };
            Assert.NotNull((string)JObject.Parse(await (await Http.PostAsync("desktopToken", new FormUrlEncodedContent(refresh))).Content.ReadAsStringAsync())["access_token"]);
        }

        [Fact]
        public async Task CodeForAConnectingDeviceIsKeptWhereTheWebSiteDoesNotServeIt()
        {
            var token = await TokenAsync("token", await Db.NewUserAsync(await Db.NewCompanyAsync(), "Administrator"));

            Assert.True((await SendAsync(HttpMethod.Post, "api/Client/ConnectDevice", token, Json(new { Code = "ABCD", LocationName = "Lobby" }))).IsSuccessStatusCode);
            Assert.NotEqual(System.Net.HttpStatusCode.OK, (await Http.GetAsync("Content/privateCode.txt")).StatusCode);
            Assert.NotEqual(System.Net.HttpStatusCode.OK, (await Http.GetAsync("App_Data/privateCode.txt")).StatusCode);
        }

        [Fact]
        public async Task SnapshotPostedToImageCacheIsServedBack()
        {
            var token = await TokenAsync("desktopToken", await Db.NewUserAsync(await Db.NewCompanyAsync()));
            var mac = Db.NewMac();
            var snapshot = new JObject
            {
                ["MachinePhysicalAddress"] = mac,
                ["Screens"] = new JArray(new JObject { ["ScreenId"] = "1", ["ScreenIndex"] = 0, ["Image"] = Convert.ToBase64String(new byte[] { 1, 2, 3 }) })
            };
            Assert.True((await SendAsync(HttpMethod.Post, "ImageCache/Post", token, Json(snapshot))).IsSuccessStatusCode);

            var get = await SendAsync(HttpMethod.Get, $"ImageCache/Get?physicalAddress={mac}&screenId=1&screenIndex=0", token);
            Assert.Equal(new byte[] { 1, 2, 3 }, await get.Content.ReadAsByteArrayAsync());
        }

        [Fact]
        public async Task AgentRegistrationIsRefusedAnonymouslyAndDoneForASignedInUser()
        {
            var token = await TokenAsync("desktopToken", await Db.NewUserAsync(await Db.NewCompanyAsync(), "Administrator"));
            var body = new JObject { ["Email"] = Db.Unique("mail") + "@example.org", ["Password"] = "Secret-123", ["PasswordRepeat"] = "Secret-123" };

            Assert.Equal(System.Net.HttpStatusCode.Unauthorized, (await Http.PostAsync("api/Account/Register", Json(body))).StatusCode);
            Assert.True((await SendAsync(HttpMethod.Post, "api/Account/Register", token, Json(body))).IsSuccessStatusCode);
            Assert.NotNull(await Db.NewUserManager().FindByEmailAsync((string)body["Email"]));
        }

        [Fact]
        public async Task PlaylistFileIsServedFromWhereTheServerKeepsIt()
        {
            var user = await Db.NewUserAsync(await Db.NewCompanyAsync());
            var folder = System.IO.Directory.CreateDirectory(System.IO.Path.Combine(System.IO.Path.GetTempPath(), Db.Unique("shared"))).FullName;
            System.IO.File.WriteAllBytes(System.IO.Path.Combine(folder, "a.png"), new byte[] { 4, 5 });
            var file = await Db.NewUnitOfWork().FilesRepository.AddAsync(new File { Id = Guid.NewGuid().ToString(), FileName = "a.png", Title = "a.png", UserId = user.Id, SharedDirectoryPath = folder });

            var response = await SendAsync(HttpMethod.Get, "api/File/GetFile/" + file.Id, await TokenAsync("desktopToken", user));
            Assert.Equal(new byte[] { 4, 5 }, await response.Content.ReadAsByteArrayAsync());
        }

        [Fact]
        public async Task AgentLogsPostedAsTheAgentPostsThemAreKept()
        {
            var name = Db.Unique("AldeLix_logs_") + ".zip";
            var file = new ByteArrayContent(new byte[] { 6 });
            file.Headers.ContentDisposition = new System.Net.Http.Headers.ContentDispositionHeaderValue("attachment") { FileName = name };
            var content = new MultipartFormDataContent { file, { new StringContent(Db.NewMac()), "machinePhysicalAddress" } };

            Assert.True((await SendAsync(HttpMethod.Post, "api/File/DownloadLogs", await TokenAsync("desktopToken", await Db.NewUserAsync(await Db.NewCompanyAsync())), content)).IsSuccessStatusCode);
            Assert.True(System.IO.File.Exists(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../Zenlelin.Web/Content/Logs", name)));
        }

        [Fact]
        public async Task GeneratedOSBaseKeysFileIsDownloadedByItsName()
        {
            var token = await TokenAsync("desktopToken", await Db.NewUserAsync(await Db.NewCompanyAsync()));
            var body = new JObject { ["FileName"] = Db.Unique("keys") + ".txt", ["Keys"] = new JArray("K1", "K2") };
            Assert.True((await SendAsync(HttpMethod.Post, "api/licenses/generate-osbase-license-keys-file", token, Json(body))).IsSuccessStatusCode);

            var response = await SendAsync(HttpMethod.Get, "api/licenses/download-osbase-file?fileName=" + body["FileName"], token);
            Assert.Equal("K1\nK2\n", (await response.Content.ReadAsStringAsync()).Replace("\r", ""));
        }

        [Fact]
        public async Task ActualMonitorsAnswerOneOnlyWhenEveryScreenIsKnown()
        {
            var user = await Db.NewUserAsync(await Db.NewCompanyAsync());
            var (_, monitor) = await Db.NewMachineAsync(Db.NewUnitOfWork(), user.Id);
            var token = await TokenAsync("desktopToken", user);
            var known = new JObject { ["MonitorUniqueKey"] = monitor.ScreenUniqueId, ["BoundX"] = "1920", ["BoundY"] = "0" };

            var response = await SendAsync(HttpMethod.Post, "api/Monitor/add-actual-monitors", token, Json(new JArray(known)));
            Assert.Equal("1", await response.Content.ReadAsStringAsync());
            response = await SendAsync(HttpMethod.Post, "api/Monitor/add-actual-monitors", token, Json(new JArray(known, new JObject { ["MonitorUniqueKey"] = Db.Unique("none") })));
            Assert.Equal("0", await response.Content.ReadAsStringAsync());
        }
    }
}
