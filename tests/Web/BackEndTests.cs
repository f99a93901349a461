using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Backend.Tests.Data;
using Microsoft.AspNet.SignalR.Client;
using Microsoft.AspNet.SignalR.Client.Transports;
using Newtonsoft.Json.Linq;
using Xunit;
using Zenlelin.Common.Domain.Models.RealTimeInteraction;
using Zenlelin.Domain.Core.Entities;

namespace Backend.Tests.Web
{
    /// <summary>
    /// The back end as its clients reach it: started by 002_Zenlelin/Web/host/start.sh (nginx and
    /// fastcgi-mono-server4, at ZENLELIN_URL or http://127.0.0.1:8080), the agent's own SignalR client.
    /// </summary>
    public class BackEndTests
    {
        private static readonly string Url = Environment.GetEnvironmentVariable("ZENLELIN_URL") ?? "http://127.0.0.1:8080";
        private static readonly HttpClient Http = new HttpClient { BaseAddress = new Uri(Url) };

        private static async Task<HttpResponseMessage> SignInAsync(string endpoint, string userName, string password)
        {
            return await Http.PostAsync(endpoint, new FormUrlEncodedContent(new Dictionary<string, string>
            {
                { "grant_type", "password" }, { "username", userName }, { "password", password }
            }));
        }

        private static async Task<string> TokenAsync(string endpoint, ApplicationUser user)
        {
            var response = await SignInAsync(endpoint, user.UserName, "Secret-123");
            return (string)JObject.Parse(await response.Content.ReadAsStringAsync())["access_token"];
        }

        private static async Task<JToken> GetAsync(string path, string token)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, path);
            request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
            var response = await Http.SendAsync(request);
            Assert.True(response.IsSuccessStatusCode, await response.Content.ReadAsStringAsync());
            return JToken.Parse(await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task DesktopTokenIsGivenForThePasswordAndRefusedWithTheAgentsErrorShape()
        {
            var user = await Db.NewUserAsync(await Db.NewCompanyAsync(), "Administrator");

            Assert.False(string.IsNullOrEmpty(await TokenAsync("desktopToken", user)));
            var refused = await SignInAsync("desktopToken", user.UserName, "wrong-password");
            Assert.Equal("{\"error\":\"unknown_user\"}", await refused.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task MachineRegisteredThroughTheHubIsSynchronizedWithItsMonitors()
        {
            var user = await Db.NewUserAsync(await Db.NewCompanyAsync(), "Administrator");
            var token = await TokenAsync("desktopToken", user);
            var mac = Db.NewMac();
            var connection = new HubConnection(Url + "/signalr", new Dictionary<string, string> { { "access_token", token } });
            var hub = connection.CreateHubProxy("GatewayHub");
            await connection.Start(new LongPollingTransport());
            await hub.Invoke("RegisterToDesktopMachineGroup", new Machine
            {
                PhysicalAddress = mac, Title = "Lobby", Version = "v 1.0", HostName = "host", IpAddress = "127.0.0.1",
                Monitors = new List<Monitor> { new Monitor { MachinePhysicalAddress = mac, MonitorHandler = "7", MonitorTitle = "Screen 7", ScreenUniqueId = Db.Unique("screen") } }
            });
            connection.Stop();

            var synch = await GetAsync("api/Machine/GetSynchDataAsync/" + mac, token);
            Assert.Equal("7", (string)synch["MonitorProfiles"][0]["MonitorHandler"]);
            Assert.Equal("127.0.0.1", (string)synch["MonitorProfiles"][0]["Machine"]["IpAddress"]);
        }

        [Fact]
        public async Task ServicePushThroughTheHubContextReachesTheSignedInWebUser()
        {
            var user = await Db.NewUserAsync(await Db.NewCompanyAsync(), "Administrator");
            var connection = new HubConnection(Url + "/signalr", new Dictionary<string, string> { { "access_token", await TokenAsync("token", user) } });
            var received = new TaskCompletionSource<string>();
            connection.CreateHubProxy("GatewayHub").On<string>("InfoNotification", message => received.TrySetResult(message));
            await connection.Start(new LongPollingTransport());

            var request = new HttpRequestMessage(HttpMethod.Post, "api/Machine/notify-user-with-info")
            {
                Content = new StringContent(JObject.FromObject(new Notification { UserId = user.Id, Message = "hello" }).ToString(), System.Text.Encoding.UTF8, "application/json")
            };
            request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", await TokenAsync("desktopToken", user));
            Assert.True((await Http.SendAsync(request)).IsSuccessStatusCode);

            Assert.Same(received.Task, await Task.WhenAny(received.Task, Task.Delay(15000)));
            Assert.Equal("hello", received.Task.Result);
            connection.Stop();
        }

        [Fact]
        public async Task SnapshotPostedToImageCacheIsServedBack()
        {
            var token = await TokenAsync("desktopToken", await Db.NewUserAsync(await Db.NewCompanyAsync()));
            var mac = Db.NewMac();
            var request = new HttpRequestMessage(HttpMethod.Post, "ImageCache/Post")
            {
                Content = new StringContent(new JObject
                {
                    ["MachinePhysicalAddress"] = mac,
                    ["Screens"] = new JArray(new JObject { ["ScreenId"] = "1", ["ScreenIndex"] = 0, ["Image"] = Convert.ToBase64String(new byte[] { 1, 2, 3 }) })
                }.ToString(), System.Text.Encoding.UTF8, "application/json")
            };
            request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
            Assert.True((await Http.SendAsync(request)).IsSuccessStatusCode);

            var get = new HttpRequestMessage(HttpMethod.Get, $"ImageCache/Get?physicalAddress={mac}&screenId=1&screenIndex=0");
            get.Headers.Authorization = request.Headers.Authorization;
            Assert.Equal(new byte[] { 1, 2, 3 }, await (await Http.SendAsync(get)).Content.ReadAsByteArrayAsync());
        }
    }
}
