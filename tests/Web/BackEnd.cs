using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNet.SignalR.Client;
using Microsoft.AspNet.SignalR.Client.Transports;
using Newtonsoft.Json.Linq;
using Zenlelin.Domain.Core.Entities;

namespace Backend.Tests.Web
{
    /// <summary>
    /// The running back end (ZENLELIN_URL or http://127.0.0.1:8080) as its clients reach it: signed in at a
    /// token endpoint ("token" for the web user, "desktopToken" for the agent), called with the bearer token,
    /// and the agent's own SignalR client on GatewayHub.
    /// </summary>
    internal static class BackEnd
    {
        internal static readonly string Url = Environment.GetEnvironmentVariable("ZENLELIN_URL") ?? "http://127.0.0.1:8080";
        internal static readonly HttpClient Http = new HttpClient { BaseAddress = new Uri(Url) };

        /// <summary>
        /// The endpoint's answer to the password grant, as its text.
        /// </summary>
        internal static async Task<string> SignInAsync(string endpoint, string userName, string password = "Secret-123")
        {
            var response = await Http.PostAsync(endpoint, new FormUrlEncodedContent(new Dictionary<string, string>
            {
                { "grant_type", "password" }, { "username", userName }, { "password", password }
            }));
            return await response.Content.ReadAsStringAsync();
        }

        internal static async Task<string> TokenAsync(string endpoint, ApplicationUser user) =>
            (string)JObject.Parse(await SignInAsync(endpoint, user.UserName))["access_token"];

        internal static async Task<HttpResponseMessage> SendAsync(HttpMethod method, string path, string token, HttpContent content = null)
        {
            var request = new HttpRequestMessage(method, path) { Content = content };
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            return await Http.SendAsync(request);
        }

        /// <summary>
        /// A GET, or a POST of the body as JSON; the answer's status and its JSON (null when empty).
        /// </summary>
        internal static async Task<(HttpStatusCode Status, JToken Body)> CallAsync(string path, string token, object body = null)
        {
            var response = await SendAsync(body == null ? HttpMethod.Get : HttpMethod.Post, path, token, body == null ? null : Json(body));
            var text = await response.Content.ReadAsStringAsync();
            return (response.StatusCode, text.Length == 0 ? null : JToken.Parse(text));
        }

        /// <summary>
        /// The body as JSON content; no body is an empty one.
        /// </summary>
        internal static StringContent Json(object body) =>
            new StringContent(body == null ? "" : JToken.FromObject(body).ToString(), Encoding.UTF8, "application/json");

        internal static async Task<(HubConnection Connection, IHubProxy Hub)> ConnectAsync(string token)
        {
            var connection = new HubConnection(Url + "/signalr", new Dictionary<string, string> { { "access_token", token } });
            var hub = connection.CreateHubProxy("GatewayHub");
            await connection.Start(new LongPollingTransport());
            return (connection, hub);
        }
    }
}
