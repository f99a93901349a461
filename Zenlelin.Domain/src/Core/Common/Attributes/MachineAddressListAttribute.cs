/*
 * Validates that a property or parameter holds a non-empty list of machine addresses, each 10 to
 * 12 hex digits. When any entry fails, it puts the failing entries into the error message.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace Zenlelin.Domain.Core.Common.Attributes
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Parameter)]
    public class MachineAddressListAttribute : ValidationAttribute
    {
        public MachineAddressListAttribute() : base("Collection of machine addresses is empty or null.")
        {
        }
        public override bool IsValid(object value)
        {
            var isValid = true;

            if (value != null)
            {
                // Only values implementing IList<string>, such as a string array or List<string>,
                // are checked. Any other type falls to the empty-or-null branch below.
                var machines = value as IList<string>;
                if (machines != null && machines.Count > 0)
                {
                    var machineAddressRegexAttribute = new RegularExpressionAttribute("^[a-fA-F0-9]{10,12}$");

                    // Blank entries are tested first because the pattern attribute treats null and
                    // empty strings as valid. For example, "00a0c9ff12" passes and "00-a0-c9"
                    // fails.
                    var invalidMachineAddresses = machines
                            .Where(address => string.IsNullOrWhiteSpace(address) || !machineAddressRegexAttribute.IsValid(address))
                            .ToList();

                    if (invalidMachineAddresses.Any())
                    {
                        var invalidAddressesString = string.Join(",", invalidMachineAddresses);
                        // Overwrites ErrorMessage on the instance, so the text reflects the latest
                        // failing call; ["zz","12"] gives "Invalid machine addresses: zz,12".
                        this.ErrorMessage = $"Invalid machine addresses: {invalidAddressesString}";
                        isValid = false;
                    }
                }
                else
                {
                    this.ErrorMessage = "Collection of machine addresses is empty or null.";
                    isValid = false;
                }
            }
            else
            {
                this.ErrorMessage = "Collection of machine addresses is empty or null.";
                isValid = false;
            }

            return isValid;
        }
    }
}
