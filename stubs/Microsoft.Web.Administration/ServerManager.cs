// Stand-in for Microsoft.Web.Administration (IIS configuration API; not served, and no IIS on these
// machines): the members the installer's CopyIISSite and RestoreBindings call. There is no IIS here,
// so the server starts with no sites; sites and bindings live in memory and CommitChanges keeps them.
using System;
using System.Collections.ObjectModel;

namespace Microsoft.Web.Administration
{
    public class ServerManager : IDisposable
    {
        public SiteCollection Sites { get; } = new SiteCollection();

        public void CommitChanges()
        {
        }

        public void Dispose()
        {
        }
    }

    public class SiteCollection : Collection<Site>
    {
        /// <summary>
        /// A new site starts with one http binding on every address at the given port, which is
        /// why callers remove binding 0 before adding their own.
        /// </summary>
        public Site Add(string name, string physicalPath, int port)
        {
            var site = new Site { Name = name, PhysicalPath = physicalPath };
            site.Bindings.Add($"*:{port}:", "http");
            Add(site);
            return site;
        }
    }

    public class Site
    {
        public string Name { get; set; }

        public string PhysicalPath { get; set; }

        public BindingCollection Bindings { get; } = new BindingCollection();
    }

    public class BindingCollection : Collection<Binding>
    {
        public Binding Add(string bindingInformation, string bindingProtocol)
        {
            var binding = new Binding { BindingInformation = bindingInformation, Protocol = bindingProtocol };
            Add(binding);
            return binding;
        }

        public Binding Add(string bindingInformation, byte[] certificateHash, string certificateStoreName)
        {
            var binding = new Binding
            {
                BindingInformation = bindingInformation,
                Protocol = "https",
                CertificateHash = certificateHash,
                CertificateStoreName = certificateStoreName
            };
            Add(binding);
            return binding;
        }
    }

    public class Binding
    {
        public string Protocol { get; set; }

        public string BindingInformation { get; set; }

        public byte[] CertificateHash { get; set; }

        public string CertificateStoreName { get; set; }
    }
}
