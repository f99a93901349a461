// Stand-in for the SignalR System.Web/OWIN host adapter: an async System.Web handler that wraps the
// request and response for the real SignalR core and runs its HubDispatcher.
using System.Threading.Tasks;
using System.Web;
using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Hosting;
using Microsoft.AspNet.SignalR.Hubs;

namespace SignalR.SystemWeb
{
    public class SignalRHandler : HttpTaskAsyncHandler
    {
        private readonly HubConfiguration _configuration;

        public SignalRHandler(HubConfiguration configuration)
        {
            _configuration = configuration;
        }

        public override async Task ProcessRequestAsync(HttpContext context)
        {
            var dispatcher = new HubDispatcher(_configuration);
            dispatcher.Initialize(_configuration.Resolver);
            var request = new SystemWebRequest(context);
            if (!dispatcher.Authorize(request))
            {
                context.Response.StatusCode = context.User != null && context.User.Identity.IsAuthenticated ? 403 : 401;
                return;
            }
            context.Response.BufferOutput = false;
            // nginx would otherwise hold back server-sent events until its buffer fills.
            context.Response.AddHeader("X-Accel-Buffering", "no");
            using (var response = new SystemWebResponse(context))
            {
                await dispatcher.ProcessRequest(new HostContext(request, response));
            }
        }
    }
}
