namespace AldeLix.Constants
{
    /// <summary>
    /// What "adb connect" answered.
    /// </summary>
    public enum ConnectAdbStatus
    {
        InvalidCommand,
        Connected,
        AlreadyConnected
    }
}
