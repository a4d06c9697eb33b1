/*
 * Sends one email over SMTP from the fields of an EmailDTO: sender, recipients, subject, a body
 * with an optional signature, and file attachments. SendEmail builds the message and sends it. It
 * logs a missing attachment file or any exception to the event log instead of throwing, so callers
 * get no signal of failure.
 */
using PluginsLib.Classes;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Mail;

namespace GetIzvestajiMailPluginLib
{
    /// <summary>
    /// One outgoing message together with the SMTP account used to send it. Both lists start empty,
    /// so callers can add to them without null checks.
    /// </summary>
    public class EmailDTO
    {
        public string senderEmail;
        public string smtpClient;
        public string username;
        public string password;
        public int port;
        public bool isSSL = true;
        public List<string> receptionsList = new List<string>();
        public string subject;
        public string body;
        public bool isBodyHTML = false;
        public List<string> attachmentList = new List<string>();

        public string signature;
        /// <summary>
        /// Only controls whether attachment errors are printed to the console after a successful
        /// send.
        /// </summary>
        public bool showLogInConsole = false;
    }


    public static class SendEmailUtility
    {
        public static void SendEmail(EmailDTO pEmailDTO)
        {
            String attachErrors = "Attachment ERROR:";
            bool errorHappen = false;
            try
            {
                // Disposing the message also closes its attachment files, on a failed send too.
                using (MailMessage mail = new MailMessage())
                using (SmtpClient smtpServer = new SmtpClient(pEmailDTO.smtpClient))
                {
                    mail.From = new MailAddress(pEmailDTO.senderEmail);

                    foreach (string mailAddress in pEmailDTO.receptionsList)
                    {
                        mail.To.Add(mailAddress);
                    }

                    // A missing file is skipped and recorded, and the message is still sent
                    // without it.
                    foreach (string attachFile in pEmailDTO.attachmentList)
                    {
                        if (System.IO.File.Exists(attachFile))
                        {
                            Attachment attachment = new Attachment(attachFile);
                            mail.Attachments.Add(attachment);
                        }
                        else
                        {
                            errorHappen = true;
                            attachErrors += "Ne postoji datoteka: " + attachFile;
                            attachErrors += "\n";
                        }
                    }

                    mail.Subject = pEmailDTO.subject;
                    mail.IsBodyHtml = pEmailDTO.isBodyHTML;
                    mail.Body = pEmailDTO.body;

                    // The signature follows a blank line: body "Hi" with signature "S" becomes
                    // "Hi", an empty line, then "S".
                    if (!String.IsNullOrEmpty(pEmailDTO.signature))
                    {
                        mail.Body += "\n\n";
                        mail.Body += pEmailDTO.signature;
                    }

                    smtpServer.Port = pEmailDTO.port;
                    smtpServer.Credentials = new NetworkCredential(pEmailDTO.username, pEmailDTO.password);
                    smtpServer.EnableSsl = pEmailDTO.isSSL;

                    smtpServer.Send(mail);

                    // Releases the attachment file handles straight after a successful send, so
                    // the caller can delete the files.
                    foreach (Attachment attachment in mail.Attachments)
                    {
                        attachment.Dispose();
                    }

                    if (pEmailDTO.showLogInConsole)
                    {
                        if (errorHappen)
                        {
                        Console.WriteLine(attachErrors);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The log line always includes the attachment text, which reads only "Attachment
                // ERROR:" when no file was missing.
                Utility.WriteLog("IZMENA: " + attachErrors +" " + e.Message, EventLogType.Error);
            }
        }
    }
}
