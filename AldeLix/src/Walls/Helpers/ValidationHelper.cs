using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using log4net;

namespace AldeLix.Walls.Helpers
{
    /// <summary>
    /// Checks on what the walls' services read from the registry; a failed check is logged and
    /// thrown, naming the method that made it.
    /// </summary>
    public static class ValidationHelper
    {
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static void ValidateDoesItemIsNotNull<T>(T item, string errorMessage, string methodName)
            where T : class
        {
            if (item == null)
            {
                var message = $"{methodName}: {errorMessage}";
                _logger.Error(message);
                throw new InvalidOperationException(message);
            }
        }

        public static void ValidateCollectionFromRegistryIsNullOrEmpty<T>(IEnumerable<T> collection, string collectionName, string methodName)
        {
            if (collection == null || !collection.Any())
            {
                var message = $"{methodName}: no {collectionName} found in the registry.";
                _logger.Error(message);
                throw new InvalidOperationException(message);
            }
        }
    }
}
