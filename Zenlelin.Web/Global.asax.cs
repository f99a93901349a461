using System;
using System.Configuration;
using System.Reflection;
using System.Security.Cryptography;
using System.Web;
using System.Web.Http;
using System.Web.Routing;
using AutoMapper;
using log4net;
using Microsoft.AspNet.SignalR;
using OAuthBearerServer;
using SignalR.SystemWeb;
using Zenlelin.Domain.Core.Constants.Web;
using Zenlelin.RealtimeGatewayHub.SignalR;
using Zenlelin.Services;
using Zenlelin.Services.Cache;
using Zenlelin.Web.Data;
using Zenlelin.Web.Filters;
using Zenlelin.Web.Providers;

namespace Zenlelin.Web
{
    /// <summary>
    /// The back end's start: logging, the mapping profile, the connection string, the token
    /// endpoints, the SignalR hub and the Web API routes.
    /// </summary>
    public class WebApiApplication : HttpApplication
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        protected void Application_Start()
        {
            log4net.Config.XmlConfigurator.Configure();
            // The tokens and SignalR protect with this user's key, which Mono makes on first use without a lock:
            // requests that arrive together would each make one. Make it once here, before they run side by side.
            ProtectedData.Protect(new byte[1], null, DataProtectionScope.CurrentUser);

            ServiceFactory.ConnectionString = ConfigurationManager.ConnectionStrings[WebConstants.DataDefaultConnectionName].ConnectionString;
            ServiceFactory.Mapper = new MapperConfiguration(configuration => configuration.AddProfile<ServicesMappingProfile>()).CreateMapper();

            foreach (var endpoint in new[] { WebConstants.GatewayTokenEndpoint, WebConstants.DesktopClientTokenEndpoint, WebConstants.AndroidClientTokenEndpoint, WebConstants.ApiTokenEndpoint })
            {
                var tokenEndpoint = endpoint;
                RouteTable.Routes.Add(new Route(tokenEndpoint.TrimStart('/'), new TokenEndpoint(() => new ApplicationTokenProvider(tokenEndpoint, new ServiceFactory()))));
            }

            SignalRHost.MapHubs(RouteTable.Routes, WebConstants.GatewaySignalREndpoint.TrimStart('/') + "/{*operation}", new HubConfiguration { Resolver = GlobalHost.DependencyResolver });
            ServiceFactory.MonitorCache = new MonitorCacheService(new UnitOfWork(ServiceFactory.ConnectionString), GlobalHost.ConnectionManager.GetHubContext<GatewayHub>());
            // One shared-folder watcher for the application: its constructor starts the polling.
            ServiceFactory.DirectoriesChecker = new DirectoriesCheckerService(LogManager.GetLogger(typeof(DirectoriesCheckerService)),
                new UnitOfWork(ServiceFactory.ConnectionString), GlobalHost.ConnectionManager.GetHubContext<GatewayHub>());

            GlobalConfiguration.Configure(configuration =>
            {
                configuration.MapHttpAttributeRoutes();
                configuration.Filters.Add(new ServiceExceptionFilterAttribute());
            });
            _log.Info("Back end started");
        }

        protected void Application_AuthenticateRequest(object sender, EventArgs e)
        {
            BearerTokens.Authenticate(Context);
        }

        protected void Application_End()
        {
            SignalRHost.Stop();
        }
    }
}
