namespace Zenlelin.Domain.Core.ViewModels.AccountViewModels.UserModels
{
    /// <summary>
    /// The same secret twice: as a QR code image address and as a key to type in by hand.
    /// </summary>
    public class TwoFactorAuthCodesViewModel
    {
        public string QRCode { get; set; }

        public string ManualCode { get; set; }
    }
}
