/*
 * Carries the settings for one schema deployment: database name, table names, host address, API
 * and web ports with their SSL variants, and the front-end zip directory.
 */
using System.Collections.Generic;

namespace Zenlelin.Common.Domain.Models.WidgetModels
{
    public class SchemaDeploymentModel
    {
        public string DbName { get; set; }
        public List<string> Tables { get; set; }
        public string IpAddress { get; set; }
        public int ServerPort { get; set; }
        public int ServerSslPort { get; set; }
        public int WebPort { get; set; }
        public int WebSslPort { get; set; }
        public string PathToFrontEndZipDirectory { get; set; }
    }
}
