namespace Zenlelin.Domain.Core.Entities
{
    /// <summary>
    /// Where the PDF assigner fetches files from, with which credentials, and where it stores
    /// them.
    /// </summary>
    public class PdfAssignerSettings
    {
        public string ServerUrl { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        public string DownloadFilePath { get; set; }
    }
}
