// Stand-in for the SignalR System.Web/OWIN host adapter (Microsoft.AspNet.SignalR.SystemWeb and the
// OWIN assemblies it needs are not served): starts the real SignalR core without OWIN and maps its
// hub dispatcher at a System.Web route.
using System.Threading;
using System.Web.Routing;
using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Hosting;
using Microsoft.AspNet.SignalR.Infrastructure;

namespace SignalR.SystemWeb
{
    public static class SignalRHost
    {
        private static readonly CancellationTokenSource HostShutdown = new CancellationTokenSource();

        /// <summary>
        /// Registers what OWIN's host would (the data protector), starts the core's host services
        /// and maps the hub dispatcher at url (for instance "signalr/{*operation}").
        /// </summary>
        public static void MapHubs(RouteCollection routes, string url, HubConfiguration configuration)
        {
            var resolver = configuration.Resolver;
            resolver.Register(typeof(IProtectedData), () => new DefaultProtectedData());
            resolver.InitializeHost("SignalR.SystemWeb", HostShutdown.Token);
            routes.Add(new Route(url, new SignalRRouteHandler(configuration)));
        }

        public static void Stop()
        {
            HostShutdown.Cancel();
        }

        private class SignalRRouteHandler : IRouteHandler
        {
            private readonly HubConfiguration _configuration;

            public SignalRRouteHandler(HubConfiguration configuration)
            {
                _configuration = configuration;
            }

            public System.Web.IHttpHandler GetHttpHandler(RequestContext requestContext)
            {
                return new SignalRHandler(_configuration);
            }
        }
    }
}
