using System;

namespace AldeLix.DraroLio.Util.Exceptions
{
    /// <summary>
    /// The server failed while handling the agent's request (HTTP 500).
    /// </summary>
    public class InternalServerErrorException : Exception
    {
        public InternalServerErrorException(string message)
            : base(message)
        {
        }

        public InternalServerErrorException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
