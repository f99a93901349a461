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
    /// The agent's machine, wall, ADB, remote control and window jobs as the running back end
    /// (ZENLELIN_URL or http://127.0.0.1:8080) passes them between the web user and the agent.
    /// </summary>
    public class AgentJoinTests
    {
        /// <summary>
        /// Waits at most 15 seconds for a hub callback. On timeout WhenAny returns the delay task,
        /// so Assert.Same fails instead of the test hanging. Result does not block here because the
        /// task has already completed.
        /// </summary>
        private static async Task<T> Within<T>(TaskCompletionSource<T> received)
        {
            Assert.Same(received.Task, await Task.WhenAny(received.Task, Task.Delay(15000)));
            return received.Task.Result;
        }

        [Fact]
        public async Task LocationTitleTheAgentReportsAfterARenameIsKept()
        {
            var user = await Db.NewUserAsync(await Db.NewCompanyAsync(), "Administrator");
            var (machine, _) = await Db.NewMachineAsync(Db.NewUnitOfWork(), user.Id);
            var body = new JObject { ["MachinePhysicalAddress"] = machine.PhysicalAddress, ["NewTitle"] = "Hall", ["SnapshotInterval"] = 1 };

            // The rename is posted with the agent's desktop token, and the stored title is then
            // read back from the database.
            Assert.True((await SendAsync(HttpMethod.Post, "api/Machine/UpdateMachineTitle", await TokenAsync("desktopToken", user), Json(body))).IsSuccessStatusCode);
            Assert.Equal("Hall", (await Db.NewUnitOfWork().MachinesRepository.GetOneAsync(machine.PhysicalAddress)).Title);
        }

        [Fact]
        public async Task WallCommandIsRefusedByTheLicenceOfThisServer()
        {
            var user = await Db.NewUserAsync(await Db.NewCompanyAsync(), "Administrator");
            var response = await SendAsync(HttpMethod.Post, "api/WallManagement/TurnOnScreensIdentification?physicalAddress=" + Db.NewMac(), await TokenAsync("token", user), Json(null));

            // The licence refusal comes back as a 500 with the message in the body. The address is
            // a fresh one, so the refusal is expected even for a machine not in the database.
            Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
            Assert.Contains("This feature isn't allowed by your license.", await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task AdbAnswerOfTheAgentReachesTheWebUser()
        {
            var user = await Db.NewUserAsync(await Db.NewCompanyAsync());
            var (web, hub) = await ConnectAsync(await TokenAsync("token", user));
            var received = new TaskCompletionSource<JObject>();
            hub.On<JObject>("NotifyUserAdb", notification => received.TrySetResult(notification));

            var body = new JObject { ["UserId"] = user.Id, ["Sender"] = "AdbConnectDevice", ["Message"] = "Device already connected" };
            Assert.True((await SendAsync(HttpMethod.Post, "api/ADB/notify-user-adb", await TokenAsync("desktopToken", user), Json(body))).IsSuccessStatusCode);
            // The agent posts with the desktop token, and the answer arrives on the web user's hub
            // connection.
            Assert.Equal("Device already connected", (string)(await Within(received))["Message"]);
            web.Stop();
        }

        [Fact]
        public async Task RemoteControlSessionOpensOnTheAgentAndItsPicturesReachTheWebUser()
        {
            var user = await Db.NewUserAsync(await Db.NewCompanyAsync(), "Administrator");
            var (machine, monitor) = await Db.NewMachineAsync(Db.NewUnitOfWork(), user.Id);
            // The machine is sent over the hub together with its monitors, so the monitor returned
            // separately is attached here.
            machine.Monitors = new List<Monitor> { monitor };
            var (agent, agentHub) = await ConnectAsync(await TokenAsync("desktopToken", user));
            var opened = new TaskCompletionSource<string>();
            // Each handler is attached before the call that triggers it, so an early message
            // cannot be missed.
            agentHub.On<string, int, int, bool>("ConnectToDesktopForRemoteControl", (handler, height, width, connect) => opened.TrySetResult(handler));
            // Puts this agent connection into the machine's group, which is where the back end
            // forwards the web user's request.
            await agentHub.Invoke("RegisterToDesktopMachineGroup", machine);
            var (web, webHub) = await ConnectAsync(await TokenAsync("token", user));
            var picture = new TaskCompletionSource<string>();
            webHub.On<string, string>("RemoteControlStreaming", (handler, image) => picture.TrySetResult(image));

            var input = new JObject { ["MonitorKey"] = new JObject { ["MachinePhysicalAddress"] = machine.PhysicalAddress, ["MonitorHandler"] = monitor.MonitorHandler }, ["ShowAreaHeight"] = 360, ["ShowAreaWidth"] = 640 };
            Assert.True((await SendAsync(HttpMethod.Post, "api/RemoteControl/ConnectToDesktopForStreaming", await TokenAsync("token", user), Json(input))).IsSuccessStatusCode);
            // The agent is asked with the monitor handler as its first argument.
            Assert.Equal(monitor.MonitorHandler, await Within(opened));
            // The picture string is passed through as given and must reach the web user unchanged.
            await agentHub.Invoke("RemoteControlStreaming", monitor.MonitorHandler, "/9j/");
            Assert.Equal("/9j/", await Within(picture));
            agent.Stop();
            web.Stop();
        }

        [Fact]
        public async Task ActiveWindowsAreAskedOfTheAgentForTheWebUser()
        {
            var user = await Db.NewUserAsync(await Db.NewCompanyAsync(), "Administrator");
            var (machine, monitor) = await Db.NewMachineAsync(Db.NewUnitOfWork(), user.Id);
            machine.Monitors = new List<Monitor> { monitor };
            var (agent, agentHub) = await ConnectAsync(await TokenAsync("desktopToken", user));
            var asked = new TaskCompletionSource<string>();
            agentHub.On<string>("GetWindowsPreviewInfoAsync", userId => asked.TrySetResult(userId));
            await agentHub.Invoke("RegisterToDesktopMachineGroup", machine);

            Assert.True((await SendAsync(HttpMethod.Post, "api/Machine/GetActiveWindows?physicalAddress=" + machine.PhysicalAddress, await TokenAsync("token", user), Json(null))).IsSuccessStatusCode);
            // The agent receives the id of the web user who asked.
            Assert.Equal(user.Id, await Within(asked));
            agent.Stop();
        }

        [Fact]
        public async Task LocalLaunchersAskedThroughTheHubReachTheAskingWebUser()
        {
            var user = await Db.NewUserAsync(await Db.NewCompanyAsync(), "Administrator");
            var (machine, monitor) = await Db.NewMachineAsync(Db.NewUnitOfWork(), user.Id);
            machine.Monitors = new List<Monitor> { monitor };
            var (agent, agentHub) = await ConnectAsync(await TokenAsync("desktopToken", user));
            var asked = new TaskCompletionSource<string>();
            // The agent puts the id it receives here into the PostLocalData path, and that id
            // routes the answer back to the asking web user.
            agentHub.On<string>("FetchLocalData", contextId => asked.TrySetResult(contextId));
            await agentHub.Invoke("RegisterToDesktopMachineGroup", machine);
            var (web, webHub) = await ConnectAsync(await TokenAsync("token", user));
            var fetched = new TaskCompletionSource<JArray>();
            webHub.On<JArray>("LocalDataFetched", launchers => fetched.TrySetResult(launchers));

            await webHub.Invoke("FetchLocalData", machine.PhysicalAddress);
            var localData = new JObject { ["PhysicalAddress"] = machine.PhysicalAddress, ["LocalLaunchers"] = new JArray(new JObject { ["LauncherTitle"] = "VLC" }) };
            // The launcher list posted by the agent must reach the web user with one entry and its
            // title unchanged.
            Assert.True((await SendAsync(HttpMethod.Post, "api/Machine/PostLocalData/" + await Within(asked), await TokenAsync("desktopToken", user), Json(localData))).IsSuccessStatusCode);
            Assert.Equal("VLC", (string)(await Within(fetched)).Single()["LauncherTitle"]);
            agent.Stop();
            web.Stop();
        }
    }
}
