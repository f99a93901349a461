/*
 * Assigns a device by its id and returns a temporary session model for it.
 */
using Zenlelin.Domain.Core.ViewModels.AndroidViewModels;
using System.Threading.Tasks;

namespace Zenlelin.Services.Interfaces
{
    public interface IAndroidService
    {
        Task<TemporarySessionViewModel> Assign(string deviceId);
    }
}
