using System;

namespace Zenlelin.Domain.Core.ViewModels.AndroidViewModels
{
    /// <summary>
    /// A short code that links a device, and how long the code stays valid.
    /// </summary>
    public class TemporarySessionViewModel
    {
        public string Code { get; set; }

        public TimeSpan TimeLeft { get; set; }
    }
}
