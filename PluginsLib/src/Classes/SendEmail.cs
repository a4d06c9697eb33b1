/*
 * Sends one email over SMTP using the settings in EmailDTO. SendEmail builds the message, attaches
 * each listed file that exists and skips the rest, appends the signature, then sends. Any
 * exception is rethrown wrapped, with the collected list of missing attachments as its message.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Mail;

namespace PluginsLib.Classes
{
    /// <summary>
    /// Defaults: SSL on, plain-text body, no console log, and empty recipient and attachment lists.
    /// </summary>
    public class EmailDTO
    {
        public string senderEmail;
        public string smtpClient;
        public string username;
        public string password;
        public int port;
        public List<string> receptionsList = new List<string>();
        public List<string> attachmentList = new List<string>();
        public bool isSSL = true;
        public bool isBodyHTML = false;
        public string subject;
        public string body;
        public string signature;
        public bool showLogInConsole = false;
    }

    public static class SendEmailUtility
    {
        public static void SendEmail(EmailDTO pEmailDTO)
        {
            // Collects missing attachment paths; it also becomes the message of the wrapping
            // exception, even when the failure has nothing to do with attachments.
            string strLog = "Attachment ERROR:";
            bool prikaziLog = false;
            try
            {
                // Disposing the message also closes its attachment files.
                using (MailMessage m = new MailMessage())
                using (SmtpClient sc = new SmtpClient(pEmailDTO.smtpClient))
                {
                    m.From = new MailAddress(pEmailDTO.senderEmail);
                    foreach (string r in pEmailDTO.receptionsList)
                    {
                        m.To.Add(r);
                    }
                    foreach (string a in pEmailDTO.attachmentList)
                    {
                        if (System.IO.File.Exists(a))
                        {
                            System.Net.Mail.Attachment attachment = new Attachment(a);
                            m.Attachments.Add(attachment);
                        }
                        else {
                            // A missing file does not stop the send; e.g. a missing 'a.pdf' adds
                            // 'Ne postoji datoteka: a.pdf' and a newline.
                            prikaziLog = true;
                            strLog += "Ne postoji datoteka: " + a;
                            strLog += "\n";
                        }
                    }

                    m.Subject = pEmailDTO.subject;
                    m.IsBodyHtml = pEmailDTO.isBodyHTML;
                    m.Body = pEmailDTO.body;
                    if (!string.IsNullOrEmpty(pEmailDTO.signature))
                    {
                        // The two newlines are added even when the body is HTML.
                        m.Body += "\n\n";
                        m.Body += pEmailDTO.signature;
                    }

                    sc.Port = pEmailDTO.port;
                    sc.Credentials = new NetworkCredential(pEmailDTO.username, pEmailDTO.password);
                    sc.EnableSsl = pEmailDTO.isSSL;

                    sc.Send(m);
                    // The log is printed only after a successful send, when logging is enabled and
                    // at least one file was missing.
                    if(pEmailDTO.showLogInConsole)
                    {
                        if (prikaziLog)
                        {
                            Console.WriteLine(strLog);
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                throw new Exception(strLog, ex);
            }
        }

    }
}
