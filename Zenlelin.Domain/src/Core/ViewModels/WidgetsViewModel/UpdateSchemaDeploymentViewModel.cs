/*
 * Update input for a deployment identified by Id: tables, address, server and SSL server ports,
 * and the zip path. It has no database name or web ports.
 */
using System.Collections.Generic;

namespace Zenlelin.Domain.Core.ViewModels.WidgetsViewModel
{
    public class UpdateSchemaDeploymentViewModel
    {
        public int Id { get; set; }

        /// <summary>
        /// Tables has no initializer and stays null until set.
        /// </summary>
        public List<string> Tables { get; set; }

        public string IpAddress { get; set; }

        public int ServerPort { get; set; }

        public int ServerSslPort { get; set; }

        public string PathToFrontEndZipDirectory { get; set; }
    }
}
