/*
 * Sends Identity messages as HTML mail over SMTP. Host, port and user name come from constants,
 * and the password is an API key decrypted from app settings. Any failure during connect,
 * authenticate or send is rethrown as an ArgumentException.
 */
using System;
using System.Configuration;
using System.Threading.Tasks;
using Zenlelin.Common.Domain.Constants.Licensing;
using Zenlelin.Common.Encryption;
using Zenlelin.Domain.Core.Constants.Web;
using Microsoft.AspNet.Identity;
using MimeKit;
using MailKit.Net.Smtp;
using System.Security.Authentication;



namespace Zenlelin.Services
{
  public class EmailService : IIdentityMessageService
  {
    public Task SendAsync(IdentityMessage message)
    {
      return SendViaZeptoMail(message);
    }

    private async Task SendViaZeptoMail(IdentityMessage message)
    {
      MimeMessage msg = new MimeMessage();
      msg.From.Add(new MailboxAddress("RenmeMex (Monitors AnyWhere)", "no-reply@display-vendor.example"));
      msg.To.Add(new MailboxAddress(string.Empty, message.Destination));
      msg.Subject = message.Subject;
      msg.Body = new TextPart("html")
      {
        Text = message.Body,
      };
      // The setting is stored encrypted and is decrypted with a constant key before use.
      string apiKey = EncDec.Decrypt(ConfigurationManager.AppSettings["zoptoMailApiKey"], true, LicensingConstants.EncDecRenmeMexSecretKey);
      SmtpClient client = new SmtpClient();

      try
      {
        client.SslProtocols = SslProtocols.Tls12;
        // The false argument means no SSL on connect.
        client.Connect(EmailServiceConstants.ZoptoMailHost, EmailServiceConstants.ZoptoMailPort, false);
        client.Authenticate(EmailServiceConstants.ZoptoMailUsername, apiKey);
        client.Send(msg);
        client.Disconnect(true);
      }
      catch (Exception ex)
      {
        // The original exception's text is kept only as the message of an inner ArgumentException.
        throw new ArgumentException(ExceptionMessagesWebConstants.EmailSendingEndedWithError, new ArgumentException(ExceptionMessagesWebConstants.EmailSendingEndedWithError + $". Exception: {ex}"));
      }
    }
  }
}
