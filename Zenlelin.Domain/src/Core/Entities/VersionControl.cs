/*
 * Holds the current version and the last version without database changes.
 */
using System;

namespace Zenlelin.Domain.Core.Entities
{
    public class VersionControl
    {
        public Version CurrentVersion { get; set; }

        public Version LastVersionWithoutDatabaseChanges { get; set; }
    }
}
