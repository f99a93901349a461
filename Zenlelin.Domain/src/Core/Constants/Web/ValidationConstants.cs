/*
 * Validation pattern and messages. The pattern and both address messages repeat literals also
 * written in MachineAddressListAttribute, so any change must be made in both places.
 */
namespace Zenlelin.Domain.Core.Constants.Web
{
    public static class ValidationConstants
    {
        public const string PhysicalAddressRegex = "^[a-fA-F0-9]{10,12}$";

        public const string SelectedOnlyHoursOrMinutesError =
            "Both hours and minutes should be selected for scheduled action";

        public const string TimeToOffDisplaysEqualToOn =
            "Time when displays should be turned on cannot be equal to time to turn then off.";

        public const string InvalidMachineAddresses = "Invalid machine addresses: {0}";

        public const string InvalidMachineAddressesCollection =
            "Collection of machine addresses is empty or null.";
    }
}
