/*
 * Holds a table list and a front-end zip directory path, both unvalidated and null until set.
 */
using System.Collections.Generic;

namespace Zenlelin.Domain.Core.ViewModels.WidgetsViewModel
{
    public class SchemaFEValidationViewModel
    {
        public List<string> Tables { get; set; }

        public string PathToFrontEndZipDirectory { get; set; }
    }
}
