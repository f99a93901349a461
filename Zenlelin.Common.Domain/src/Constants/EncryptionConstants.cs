namespace Zenlelin.Common.Domain.Constants
{
    /// <summary>
    /// Only a URI constant is defined here.
    /// </summary>
    public static class EncryptionConstants
    {
        public static readonly string RequestUri = "https://www.microsoft.com";
    }
}
