/*
 * Holds the key strings and the file name used for a generated license file.
 */
using System.Collections.Generic;

namespace Zenlelin.Domain.Core.ViewModels.WallsViewModels.OSBaseViewModels
{
    public class GenerateOSBaseLicenseFileViewModel
    {
        public IEnumerable<string> Keys { get; set; }
        public string FileName { get; set; }
    }
}
