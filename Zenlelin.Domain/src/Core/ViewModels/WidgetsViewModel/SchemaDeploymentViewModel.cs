/*
 * Carries a database name, its tables, a server address with four port numbers, and a path to a
 * front-end zip directory.
 */
using System.Collections.Generic;

namespace Zenlelin.Domain.Core.ViewModels.WidgetsViewModel
{
    public class SchemaDeploymentViewModel
    {
        public string DbName { get; set; }

        public List<string> Tables { get; set; }

        public string IpAddress { get; set; }

        /// <summary>
        /// This class sets no range on the port numbers, so 0 or values above 65535 are not
        /// rejected here.
        /// </summary>
        public int ServerPort { get; set; }

        public int ServerSslPort { get; set; }

        public int WebPort { get; set; }

        public int WebSslPort { get; set; }

        public string PathToFrontEndZipDirectory { get; set; }
    }
}
