/*
 * Turns a null lookup result into a RecordNotFoundException that carries the caller's message.
 */
using Zenlelin.Domain.Core.Exceptions;

namespace Zenlelin.Services.Helpers
{
    public static class ValidationHelper
    {
        public static void ValidateDoesItemExist<T>(T item, string errorMessage) where T : class
        {
            if (item == null) throw new RecordNotFoundException(errorMessage);
        }
    }
}
