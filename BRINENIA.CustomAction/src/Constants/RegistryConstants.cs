/*
 * Names the OSBASE iDisplay registry key and its DelayTime value, with -1 as the infinite-delay
 * value.
 */
namespace BRINENIA.CustomAction.Constants
{
    public class RegistryConstants
    {
        public static readonly string OsbaseIDisplayKeyName = @"SOFTWARE\OSBASE\iDisplay";
        public static readonly string OsbaseDelayTimeValueName = "DelayTime";
        public static readonly int OsbaseInfinityDelayTimeValue = -1;
    }
}
