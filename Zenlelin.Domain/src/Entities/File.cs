using System;

namespace Zenlelin.Domain.Entities
{
    /// <summary>
    /// An uploaded file; Id is the stored name, FileName the name it had when uploaded.
    /// </summary>
    public class File
    {
        public string Id { get; set; }                  // The file name (With GUID). 
        public string FileName { get; set; }            // The file name that has been originally uploaded
        public bool IsActive { get; set; }              // This value should be mapped to zero (Non-Active) when the user deletes the file.
        public string Title { get; set; }               // Title
        public DateTime DateCreated { get; set; }       // Date Created
        /// <summary>
        /// Size is held as a double in bytes. For example, 1.5 MB is stored as 1572864.
        /// </summary>
        public double Size { get; set; }                // File Size (Stored in Bytes not KB, MB or GB).
        public string UserId { get; set; }              // The owner of the file.
        public TimeSpan? Duration { get; set; }         // Video, audio files duration (If provided) (Optional)
    }
}
