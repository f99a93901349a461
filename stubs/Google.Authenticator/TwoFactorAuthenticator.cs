// Stand-in for the GoogleAuthenticator library's TwoFactorAuthenticator, SetupCode and Base32Encoding
// (not served): time-based one-time codes through Otp.NET, the setup QR code through QRCoder.
using System;
using System.Text;
using OtpNet;
using QRCoder;

namespace Google.Authenticator
{
    public class SetupCode
    {
        public string ManualEntryKey { get; set; }

        public string QrCodeSetupImageUrl { get; set; }
    }

    public static class Base32Encoding
    {
        public static byte[] ToBytes(string input)
        {
            return OtpNet.Base32Encoding.ToBytes(input);
        }
    }

    public class TwoFactorAuthenticator
    {
        public SetupCode GenerateSetupCode(string issuer, string accountTitle, byte[] accountSecretKey, int qrPixelsPerModule, bool generateQrCode)
        {
            var key = OtpNet.Base32Encoding.ToString(accountSecretKey).TrimEnd('=');
            var setupCode = new SetupCode { ManualEntryKey = key };
            if (generateQrCode)
            {
                var uri = $"otpauth://totp/{Uri.EscapeDataString(issuer)}:{Uri.EscapeDataString(accountTitle)}?secret={key}&issuer={Uri.EscapeDataString(issuer)}";
                using (var generator = new QRCodeGenerator())
                using (var data = generator.CreateQrCode(uri, QRCodeGenerator.ECCLevel.Q))
                {
                    var png = new PngByteQRCode(data).GetGraphic(qrPixelsPerModule);
                    setupCode.QrCodeSetupImageUrl = "data:image/png;base64," + Convert.ToBase64String(png);
                }
            }
            return setupCode;
        }

        public bool ValidateTwoFactorPIN(string accountSecretKey, string twoFactorCodeFromClient, bool secretIsBase32)
        {
            var key = secretIsBase32 ? OtpNet.Base32Encoding.ToBytes(accountSecretKey) : Encoding.UTF8.GetBytes(accountSecretKey);
            // Accepts one 30-second step either side, narrower than the library's default
            // five-minute drift tolerance.
            return new Totp(key).VerifyTotp(twoFactorCodeFromClient?.Trim() ?? string.Empty, out _, new VerificationWindow(1, 1));
        }
    }
}
