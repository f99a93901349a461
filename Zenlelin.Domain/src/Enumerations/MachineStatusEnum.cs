namespace Zenlelin.Domain.Enumerations
{
    /// <summary>
    /// Values count up from 0 in the order they are declared, so adding a member in the middle
    /// shifts the stored numbers.
    /// </summary>
    public enum MachineStatusEnum
    {
        /// <summary>
        /// [Value: 0] - Machine is (Offline)
        /// </summary>
        Offline,

        /// <summary>
        /// [Value: 1] - Machine is (Online)
        /// </summary>
        Online,

        /// <summary>
        /// [Value: 2] - Machine is (Online), In-Use
        /// </summary>
        Playing
    }
}
