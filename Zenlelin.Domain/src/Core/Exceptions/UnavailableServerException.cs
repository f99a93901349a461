/*
 * Application exception for an unavailable server, created with either the default message or a
 * given one.
 */
using System;

namespace Zenlelin.Domain.Core.Exceptions
{
    public class UnavailableServerException : ApplicationException
    {
        public UnavailableServerException() : base()
        {
        }

        public UnavailableServerException( string message ) : base( message )
        {
        }
    }
}
