// Stand-in for the SignalR System.Web/OWIN host adapter: the core's IRequest over System.Web's request.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Web;
using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Hosting;

namespace SignalR.SystemWeb
{
    public class SystemWebRequest : IRequest
    {
        private readonly HttpContext _context;
        private INameValueCollection _form;

        public SystemWebRequest(HttpContext context)
        {
            _context = context;
            Url = context.Request.Url;
            LocalPath = context.Request.Path;
            QueryString = new NameValues(context.Request.QueryString);
            Headers = new NameValues(context.Request.Headers);
            Cookies = context.Request.Cookies.AllKeys.Distinct()
                .ToDictionary(name => name, name => new Cookie(name, context.Request.Cookies[name].Value), StringComparer.OrdinalIgnoreCase);
            User = context.User;
            Environment = new Dictionary<string, object> { { typeof(HttpContext).FullName, context } };
        }

        public Uri Url { get; }

        public string LocalPath { get; }

        public INameValueCollection QueryString { get; }

        public INameValueCollection Headers { get; }

        public IDictionary<string, Cookie> Cookies { get; }

        public IPrincipal User { get; }

        public IDictionary<string, object> Environment { get; }

        /// <summary>
        /// The client posts without a Content-Type, so System.Web's Form stays empty: the body is
        /// read and parsed here.
        /// </summary>
        public Task<INameValueCollection> ReadForm()
        {
            if (_form == null)
            {
                var input = _context.Request.InputStream;
                input.Position = 0;
                using (var reader = new StreamReader(input))
                {
                    _form = new NameValues(HttpUtility.ParseQueryString(reader.ReadToEnd()));
                }
            }
            return Task.FromResult(_form);
        }

        private class NameValues : INameValueCollection
        {
            private readonly NameValueCollection _values;

            public NameValues(NameValueCollection values)
            {
                _values = values;
            }

            public string this[string key] => _values[key];

            public string Get(string key)
            {
                return _values.Get(key);
            }

            public IEnumerable<string> GetValues(string key)
            {
                return _values.GetValues(key);
            }

            public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
            {
                return _values.AllKeys.Where(key => key != null)
                    .Select(key => new KeyValuePair<string, string>(key, _values[key])).GetEnumerator();
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
        }
    }
}
