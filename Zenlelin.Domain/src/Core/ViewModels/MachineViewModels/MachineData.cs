using System.Collections.Generic;

namespace Zenlelin.Domain.Core.ViewModels.MachineViewModels
{
    /// <summary>
    /// The data an agent reports about its computer, passed on to the web caller as it came, key
    /// by key.
    /// </summary>
    public class MachineData : Dictionary<string, object>
    {
    }
}
