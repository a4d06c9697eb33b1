/*
 * Runs a scheduled job that fetches report entries from the API, merges them into one email per
 * recipient address and downloads each entry's file into a per-year folder. It then sends the
 * emails and deletes the downloaded files. The constructor and Start both load settings through
 * ReadFromJSON; Start then arms the shared CTaskScheduler instance with the configured first-run
 * time and repeat interval, and Stop stops it. Each run calls GetIzvestajiMail, which catches and
 * logs failures per attachment, per email and for the whole run, so no exception leaves the
 * scheduled callback.
 */
using GetIzvestajiMailPluginLib.API;
using PluginsLib.Classes;
using PluginsLib.Plugin;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;

namespace GetIzvestajiMailPluginLib
{
    public class GetIzvestajiMailPlugin : PluginBase, PluginsLib.Interfaces.IForm
    {
        /// <summary>
        /// Read by every method here; reassigned from ReadFromJSON in the constructor and again in
        /// Start.
        /// </summary>
        private GetIzvestajiMailSettings GetIzvestajiMailSettings;

        public GetIzvestajiMailPlugin(string pSettingsPath, string pPluginName) : base(pSettingsPath, pPluginName)
        {
            // This instance, built from the path and name, is only used to call ReadFromJSON; the
            // cast result becomes the field.
            GetIzvestajiMailSettings = new GetIzvestajiMailSettings(SettingsPath, pPluginName);
            GetIzvestajiMailSettings = (GetIzvestajiMailSettings)GetIzvestajiMailSettings.ReadFromJSON();
        }

        public override void Start()
        {
        
            // Reloading before scheduling lets settings saved since construction take effect on
            // each Start.
            GetIzvestajiMailSettings = (GetIzvestajiMailSettings)GetIzvestajiMailSettings.ReadFromJSON();
            RestartTaskScheduler();
            // With the defaults 13, 0, 1 and 0 this logs "Time: 13:0" and "Repeat every: 1h 0m";
            // the minutes are not zero-padded.
            string vreme = GetIzvestajiMailSettings.vremeIzvesavanjaSat + ":" + GetIzvestajiMailSettings.vremeIzvrsavanjaMinut;
            string repeat = GetIzvestajiMailSettings.ponovnoIzvrsavanjeSat + "h " + GetIzvestajiMailSettings.ponovnoIzvrsavanjeMinut + "m" ;
            Utility.WriteLog("GetIzvestajiMail Started. Adress: " + GetIzvestajiMailSettings.sendersEmail + " Time: " + vreme + ". Repeat every: " + repeat);
        }

        public override void Stop()
        {
            CTaskScheduler.Instance.StopTask();
        }

        public void RestartTaskScheduler()
        {
            // Dividing by 60.0 keeps the minutes: 1 hour 30 minutes gives 1.5, whereas integer
            // division would give 1.0.
            double intervalInHours = GetIzvestajiMailSettings.ponovnoIzvrsavanjeSat + GetIzvestajiMailSettings.ponovnoIzvrsavanjeMinut / 60.0;
            // The scheduler gets the first-run hour and minute plus the period in hours; each
            // firing runs the whole job.
            CTaskScheduler.Instance.ScheduleTask(GetIzvestajiMailSettings.vremeIzvesavanjaSat, GetIzvestajiMailSettings.vremeIzvrsavanjaMinut, intervalInHours, () =>
            {
                GetIzvestajiMail();
            });
        }

        public void GetIzvestajiMail()
        {
            // A new client is created per run and logged in with the current loginSettings, so
            // edited login data applies on the next run.
            InfoAPI uAPI = new InfoAPI();
            uAPI.LoginData = GetIzvestajiMailSettings.loginSettings;
            String state = "";
            Utility.WriteLog("GetIzvestajiMail POZIV");
            try
            {
                List<GetIzvestajiMailPluginLib.API.DTO.GetIzvestajiMailDTO> izvestaji = uAPI.GetIzvestajiMail(out state);
                List<EmailDTO> emails = new List<EmailDTO>();
                // A null list skips grouping; the later loops then run over empty lists and
                // nothing is sent.
                if (izvestaji != null)
                    foreach (GetIzvestajiMailPluginLib.API.DTO.GetIzvestajiMailDTO izvestaj in izvestaji)
                    {
                        // Groups entries by recipient. An existing message is reused when its
                        // receptionsList already holds this address, so two entries for a@x and
                        // one for b@x give two messages, and the first carries both files. String
                        // Equals is ordinal and case-sensitive, so A@x and a@x give separate
                        // messages.
                        var emailDTO = emails.Find(mail => mail.receptionsList.Find(m => m.Equals(izvestaj.email)) != null);
                        if (emailDTO == null)
                        {
                            emailDTO = new EmailDTO();
                            emailDTO.receptionsList.Add(izvestaj.email);
                            emailDTO.isSSL = GetIzvestajiMailSettings.emailIsSSL;
                            emailDTO.senderEmail = GetIzvestajiMailSettings.sendersEmail;
                            emailDTO.smtpClient = GetIzvestajiMailSettings.emailSMTPServer;
                            emailDTO.username = GetIzvestajiMailSettings.emailUsername;
                            emailDTO.password = GetIzvestajiMailSettings.emailPassword;
                            emailDTO.port = GetIzvestajiMailSettings.emailPort;
                            emailDTO.signature = "Generisani izvestaji iz Quabetec programa";
                            // Uses the local date when the message is built, with the month name
                            // in the current culture's format.
                            emailDTO.subject = "Izvestaji za dan: " + DateTime.Now.ToString("dd MMMM yyyy");
                            // Only the first entry for an address sets the body; the bodies of
                            // later entries for that address are dropped.
                            emailDTO.body = izvestaj.body;
                            emails.Add(emailDTO);
                        }
                        // An entry without a file name still adds its address to a message, just
                        // with no attachment.
                        if (!string.IsNullOrEmpty(izvestaj.putanja))
                        {
                            try
                            {
                                using (WebClient client = new WebClient())
                                {
                                    // Files come from
                                    // <APIServerURL>:<port>/getfile/izvmail/<year>/<name> and are
                                    // stored under <downloadFolder>\<year>\<name>, so the local
                                    // and server layouts share the year level.
                                    string serverURL = GetIzvestajiMailSettings.loginSettings.APIServerURL + ":" + GetIzvestajiMailSettings.loginSettings.port;
                                    string attachServerDownload = serverURL + "/getfile/izvmail/" + DateTime.Now.Year.ToString();
                                    string downloadFolder = GetIzvestajiMailSettings.downloadFolder + "\\" + DateTime.Now.Year.ToString();
                                    if (!Directory.Exists(downloadFolder))
                                    {
                                        Directory.CreateDirectory(downloadFolder);
                                    }

                                    string path = downloadFolder + "\\" + izvestaj.putanja;

                                    // Rejects names that resolve outside the year folder, such as
                                    // ..\x, and names that resolve to the folder itself. The throw
                                    // lands in the catch below, so only this entry's attachment is
                                    // lost.
                                    if (!IsInsideFolder(downloadFolder, path))
                                    {
                                        throw new InvalidDataException("Invalid file name: " + izvestaj.putanja);
                                    }

                                    // An existing file is reused instead of being downloaded
                                    // again; the empty file created first is then overwritten by
                                    // DownloadFile.
                                    if (!File.Exists(path))
                                    {
                                        FileStream fs = File.Create(path);
                                        fs.Close();
                                        client.DownloadFile(attachServerDownload + "/" + izvestaj.putanja, path);
                                    }

                                    // Only the local path is kept; SendEmail opens the file, and
                                    // the delete loop removes it after sending.
                                    emailDTO.attachmentList.Add(path);
                                }
                            }
                            catch (Exception ex)
                            {
                                Utility.WriteLog("callApi_Click " + ex.Message, EventLogType.Error);
                            }
                        }
                    }

                // Every attached path is gathered before sending, so files are deleted whether or
                // not their message was sent.
                var usedFiles = new List<string>();
                foreach (EmailDTO dto in emails)
                {
                    dto.attachmentList.ForEach(x => usedFiles.Add(x));
                }

                foreach (EmailDTO dto in emails)
                {
                    try
                    {
                        // The surrounding catch keeps one failing message from stopping the ones
                        // after it.
                        SendEmailUtility.SendEmail(dto);
                        string allMails = "";
                        // For two recipients this builds "a@x, b@x, " with a trailing separator.
                        dto.receptionsList.ForEach(t => allMails += t + ", ");
                        Utility.WriteLog("Mail sent to: " + allMails);
                    }
                    catch (Exception ex)
                    {
                        Utility.WriteLog("Sending EMail Failed: " + ex.Message, EventLogType.Error);
                    }
                }

                //Usledi DELETE
                foreach(string path in usedFiles)
                {
                    // The Exists check also covers a path listed twice, for example two entries
                    // naming the same file, because the first pass has already deleted it.
                    if(File.Exists(path))
                        File.Delete(path);
                }
                
            }
            catch (Exception ee)
            {
                // Anything thrown outside the inner catches, such as a failure in the API call
                // itself, ends this run here and is logged.
                Utility.WriteLog(ee.Message, EventLogType.Error);
            }
        }

        private static bool IsInsideFolder(string folder, string path)
        {
            // Adding the separator to the base stops a sibling such as D:\r\y2\f from matching
            // folder D:\r\y. The length check rejects the folder itself, and the comparison
            // ignores case.
            string baseFull = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(path);
            return full.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase) && full.Length > baseFull.Length;
        }

        public string InfoTest()
        {
            InfoAPI uAPI = new InfoAPI();
            uAPI.LoginData = GetIzvestajiMailSettings.loginSettings;
            return uAPI.InfoAPITest();
        }

        public override System.Windows.Forms.UserControl GetForm()
        {
            // The form receives the current settings object and this plugin.
            return new GetIzvestajiMailForm(GetIzvestajiMailSettings, this);
        }

        /// <summary>
        /// Packs all of the message's attachments into one archive in the year folder and replaces
        /// the attachment list with that archive alone. The name starts as izvestaji.zip; while
        /// that name is taken it becomes izvestaji_1.zip, then izvestaji_2.zip, because
        /// Split('_')[0] strips the previous suffix before the next number is added.
        /// </summary>
        private EmailDTO GenerateZip(EmailDTO mail)
        {
            List<string> files = mail.attachmentList;

            string downloadFolder = GetIzvestajiMailSettings.downloadFolder + "\\" + DateTime.Now.Year.ToString();
            string finalPath = "izvestaji.zip";

            int i = 1;
            while (File.Exists(Path.Combine(downloadFolder, finalPath)))
            {
                string tName = Path.GetFileNameWithoutExtension(finalPath);
                tName = tName.Split('_')[0] + "_"+i;
                finalPath = tName + Path.GetExtension(finalPath);
                i++;
            }

            string path = Path.Combine(downloadFolder, finalPath);

            ZipArchive zip = ZipFile.Open(path, ZipArchiveMode.Create);
            foreach(string f in files)
            {
                // Entries use only the file name, so two inputs with the same name in different
                // folders would collide inside the archive.
                zip.CreateEntryFromFile(f, Path.GetFileName(f), CompressionLevel.Optimal);
            }
            // The archive is written out when it is disposed; the source files are left in place.
            zip.Dispose();

            mail.attachmentList = new List<string>();
            mail.attachmentList.Add(path);
            return mail;
        }
    }
}
