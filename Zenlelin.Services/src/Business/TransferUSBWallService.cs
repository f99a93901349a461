/*
 * Empty implementation of the USB wall transfer service interface, holding no state.
 */
using Zenlelin.Services.Interfaces;

namespace Zenlelin.Services.Business
{
    public class TransferUSBWallService : ITransferUSBWallService
    {
        public TransferUSBWallService()
        {
        }
    }
}
