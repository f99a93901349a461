// Stand-in for the SignalR System.Web/OWIN host adapter: the core's IResponse over System.Web's
// response. Mono's System.Web lacks ClientDisconnectedToken, so IsClientConnected is watched instead.
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Microsoft.AspNet.SignalR.Hosting;

namespace SignalR.SystemWeb
{
    public class SystemWebResponse : IResponse, IDisposable
    {
        private readonly HttpResponse _response;
        private readonly CancellationTokenSource _disconnected = new CancellationTokenSource();
        private readonly Timer _watch;

        public SystemWebResponse(HttpContext context)
        {
            _response = context.Response;
            // Polling each second means a dropped client can go unnoticed for up to a second.
            _watch = new Timer(_ => CheckConnected(), null, 1000, 1000);
        }

        public CancellationToken CancellationToken => _disconnected.Token;

        public int StatusCode
        {
            get => _response.StatusCode;
            set => _response.StatusCode = value;
        }

        public string ContentType
        {
            get => _response.ContentType;
            set => _response.ContentType = value;
        }

        public void Write(ArraySegment<byte> data)
        {
            try
            {
                _response.OutputStream.Write(data.Array, data.Offset, data.Count);
            }
            catch (Exception)
            {
                _disconnected.Cancel();
            }
        }

        public Task Flush()
        {
            try
            {
                _response.Flush();
            }
            catch (Exception)
            {
                _disconnected.Cancel();
            }
            return Task.FromResult(0);
        }

        public void Dispose()
        {
            _watch.Dispose();
            _disconnected.Dispose();
        }

        private void CheckConnected()
        {
            try
            {
                if (!_response.IsClientConnected)
                {
                    _disconnected.Cancel();
                }
            }
            catch (Exception)
            {
                // The request has ended; nothing to watch.
            }
        }
    }
}
