/*
 * Holds only a configuration file name, and being internal is not visible outside its assembly.
 */
using System.Configuration;

namespace Zenlelin.Domain.Core.Entities
{
    class ExeConfigurationFileMap
    {
        public string ExeConfigFilename { get; set; }
    }
}
