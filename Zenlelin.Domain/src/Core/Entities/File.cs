/*
 * Describes a stored file: string id, file name, title, active flag, creation and optional update
 * dates, size as a double, owner user id, optional duration and a shared directory path.
 */
using System;

namespace Zenlelin.Domain.Core.Entities
{
    public class File
    {
        public string Id { get; set; }

        public string FileName { get; set; }

        public bool IsActive { get; set; }

        public string Title { get; set; }
        
        public DateTime DateCreated { get; set; }

        public DateTime? DateUpdated { get; set; }

        public double Size { get; set; }

        public string UserId { get; set; }

        public TimeSpan? Duration { get; set; }

        public string SharedDirectoryPath { get; set; }
    }
}
