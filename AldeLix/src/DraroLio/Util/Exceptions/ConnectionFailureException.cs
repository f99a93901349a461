using System;

namespace AldeLix.DraroLio.Util.Exceptions
{
    /// <summary>
    /// The agent could not reach the server.
    /// </summary>
    public class ConnectionFailureException : Exception
    {
        public ConnectionFailureException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
