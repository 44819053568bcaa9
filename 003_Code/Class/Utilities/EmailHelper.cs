/*
 * Sends one e-mail through the SMTP server and port read from SelvoBexSettings.Load each time it
 * is called.
 */
using System;
using System.Net.Mail;

namespace Landetor.SPF.LicenseManager.Class.Utilities
{
    internal static class EmailHelper
    {
        /// <summary>
        /// Sends an e-mail through the SMTP server of the notification settings.
        /// </summary>
        internal static void SendEmail(string vstrTo, string vstrAdditionalAddress, string vstrSubject, string vstrBody, bool vblnIsBodyHtml, string vstrFrom, string vstrReplyTo)
        {
            var objSettings = SelvoBexSettings.Load();

            using (var objMessage = new MailMessage())
            {
                objMessage.From = new MailAddress(vstrFrom);
                foreach (var strAddress in vstrTo.Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    objMessage.To.Add(strAddress.Trim());
                }
                if (!string.IsNullOrEmpty(vstrAdditionalAddress))
                {
                    // The additional address is added as a blind copy, so the To recipients do not
                    // see it.
                    objMessage.Bcc.Add(vstrAdditionalAddress);
                }
                if (!string.IsNullOrEmpty(vstrReplyTo))
                {
                    objMessage.ReplyToList.Add(vstrReplyTo);
                }
                objMessage.Subject = vstrSubject;
                objMessage.Body = vstrBody;
                objMessage.IsBodyHtml = vblnIsBodyHtml;

                // int.Parse throws FormatException when the port setting is not a number, and
                // nothing is sent.
                using (var objClient = new SmtpClient(objSettings.SMTPServerName, int.Parse(objSettings.SMTPServerPort)))
                {
                    objClient.Send(objMessage);
                }
            }
        }
    }
}
