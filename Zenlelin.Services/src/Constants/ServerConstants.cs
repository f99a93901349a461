/*
 * Holds the file name of the server settings JSON file.
 */
namespace Zenlelin.Services.Constants
{
    public class ServerConstants
    {
        public static readonly string ServerConfigsFileName = "ServerConfigs.json";
    }
}
