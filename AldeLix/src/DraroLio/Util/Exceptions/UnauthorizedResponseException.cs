using System;

namespace AldeLix.DraroLio.Util.Exceptions
{
    /// <summary>
    /// The server refused the agent's token (HTTP 401).
    /// </summary>
    public class UnauthorizedResponseException : Exception
    {
        public UnauthorizedResponseException(string message)
            : base(message)
        {
        }

        public UnauthorizedResponseException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
