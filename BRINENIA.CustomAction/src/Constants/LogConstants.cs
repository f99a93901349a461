/*
 * Holds a single log message for editing the desktop client config.
 */
namespace BRINENIA.CustomAction.Constants
{
    public class LogConstants
    {
        public static readonly string EditDesktopClientLogMessage = "Edit config for Desktop Client";
    }
}
