namespace Zenlelin.Common.Domain.Enums.Licensing
{
    /// <summary>
    /// The values start at 1, so default(LicenseStatus) is 0, which is not a named member.
    /// </summary>
    public enum LicenseStatus
    {
        /// <summary>
        /// This is the default status after import
        /// </summary>
        Sold = 1,

        /// <summary>
        /// The license was delivered to the customer
        /// </summary>
        Delivered,

        /// <summary>
        /// The license is activated and in use
        /// </summary>
        Active,

        /// <summary>
        /// Customer licenses could turn into inactive status as the result
        /// of availability, exires_at, valid_for or times_activated_max
        /// being in conflict with the current values/conditions
        /// </summary>
        Inactive,
    }

    /// <summary>
    /// Has the same values as LicenseStatus and differs only in its name.
    /// </summary>
    public enum LicenseStatuses
    {
        Sold = 1,

        /// <summary>
        /// The license was delivered to the customer
        /// </summary>
        Delivered,

        /// <summary>
        /// The license is activated and in use
        /// </summary>
        Active,

        /// <summary>
        /// Customer licenses could turn into inactive status as the result
        /// of availability, exires_at, valid_for or times_activated_max
        /// being in conflict with the current values/conditions
        /// </summary>
        Inactive,
    }
}
