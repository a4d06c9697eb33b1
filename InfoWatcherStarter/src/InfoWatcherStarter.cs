/*
 * Runs as a Windows service that loads plugin assemblies, reads a plugin list from a JSON file in
 * the settings folder and starts each plugin, stopping them all when the service stops. An hourly
 * timer decrypts a licence file that holds an expiry date, and stops or restarts the plugins only
 * when the licence state changes. A FileSystemWatcher on the settings folder rereads the
 * service-control JSON when it changes, applies its logging settings and, if its restart flag is
 * set, restarts the plugins and writes the flag back as false. The constructor reads the paths
 * from app settings and creates or loads the control file before OnStart runs.
 */
using System;
using System.IO;
using System.Text;
using System.IO.Compression;
using System.ServiceProcess;
using System.Security.Cryptography;
using System.Configuration;
using Newtonsoft.Json;
using System.Timers;
using System.Diagnostics;
using System.ComponentModel;
using System.Net.NetworkInformation;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using PluginsLib.Plugin;
using PluginsLib.Classes;
using Portable;

namespace InfoWatcherStarter
{
    public class InfoWatcherStarter : ServiceBase
    {
        #region FIELDS
        private EventLog eventLog1;

        /// <summary>
        /// Folder that holds the plugin list, the control file, the licence file "IWS.config" and
        /// the "DLL" subfolder; the watcher in OnStart observes it.
        /// </summary>
        private string SettingsPath;
        private string AddedPluginsJSON;
        private string ServiceControlJSON;
        private string DLLsForLoadingFileName;
        private string dllsForLoadingFilePath;
        private string dllsDirPath;

        /// <summary>
        /// Replaced by the list read from JSON on every StartAllPlugins call; StopAllPlugins stops
        /// whatever it holds at that moment.
        /// </summary>
        private List<PluginBase> PluginList = new List<PluginBase>();
        /// <summary>
        /// Starts true, so plugins run at start before any licence check; CheckLicence acts only
        /// when the decrypted date disagrees with this flag, so each expiry or renewal is handled
        /// once.
        /// </summary>
        private bool isLicenceValid = true;

        /// <summary>
        /// Last control settings read from or written to the control file; null if creating,
        /// reading or parsing it failed.
        /// </summary>
        private IWSControl serviceControl = null;

        /// <summary>
        /// Runs CheckLicence every hour once OnStart has started it.
        /// </summary>
        private Timer licenceTimer = new Timer(60 * 60 * 1000);

        private FileSystemWatcher settingsListener;

        private IContainer components = null;

        /// <summary>
        /// Decrypted licence bytes are decoded as UTF-16 with this encoder; the key below is the
        /// RSA key in XML form that Decrypt loads.
        /// </summary>
        private static UnicodeEncoding _encoder = new UnicodeEncoding();
        private static string _privateKey = "<RSA_PRIVATE_KEY_XML_PLACEHOLDER>";

        #endregion

        public InfoWatcherStarter()
        {
            InitializeComponent();

            eventLog1 = new EventLog();
            if (!EventLog.SourceExists("InfoWatcherStarterSource"))
            {
                EventLog.CreateEventSource("InfoWatcherStarterSource", "InfoWatcherStarterLog");
            }
            eventLog1.Source = "InfoWatcherStarterSource";
            eventLog1.Log = "InfoWatcherStarterLog";

            // Utility writes all its log entries through this log, so it is assigned before any
            // code below can call WriteLog.
            Utility.EventLog = eventLog1;


            SettingsPath = System.Configuration.ConfigurationManager.AppSettings["SettingsPath"];
            AddedPluginsJSON = System.Configuration.ConfigurationManager.AppSettings["AddedPluginsJSON"];
            ServiceControlJSON = System.Configuration.ConfigurationManager.AppSettings["ServiceControlJSON"];
            DLLsForLoadingFileName = System.Configuration.ConfigurationManager.AppSettings["DLLsForLoading"];
            // SettingsPath must already be read here, because both derived paths are built from
            // it.
            dllsForLoadingFilePath = Path.Combine(SettingsPath, DLLsForLoadingFileName);
            dllsDirPath = Path.Combine(SettingsPath, "DLL");
            // Fills serviceControl from the control file or a new default one; if that fails the
            // field stays null, and UpdateLogSettings then keeps Utility's current logging
            // settings.
            CreateServiceControlJSON();
            UpdateLogSettings(serviceControl);
        }

        protected override void OnStart(string[] args)
        {
            Utility.WriteLog("InfoWatcherStarter Started.", EventLogType.Information);
            // Plugins start at once, while the timer only fires after its first full hour, so the
            // first licence check comes one hour after start.
            StartAllPlugins();
            licenceTimer.Elapsed += CheckLicence;
            licenceTimer.Start();

            #region Creating watcher for ServiceControlJSON
            try
            {
                // Held in a field, so the garbage collector does not end the watcher after OnStart.
                settingsListener = new FileSystemWatcher();
                settingsListener.Path = SettingsPath;
                // Changed events also fire on last-access updates, and the filter below takes
                // every file; OnServiceControlChanged discards events for any file other than the
                // control file.
                settingsListener.NotifyFilter = NotifyFilters.FileName
                                    | NotifyFilters.DirectoryName
                                    | NotifyFilters.LastWrite
                                    | NotifyFilters.LastAccess;
                settingsListener.Filter = "*";

                // Removing each handler before adding it leaves at most one subscription per
                // event.
                settingsListener.Created -= new FileSystemEventHandler(OnServiceControlChanged);
                settingsListener.Created += new FileSystemEventHandler(OnServiceControlChanged);
                settingsListener.Changed -= new FileSystemEventHandler(OnServiceControlChanged);
                settingsListener.Changed += new FileSystemEventHandler(OnServiceControlChanged);
                settingsListener.EnableRaisingEvents = true;

            }
            catch (Exception e)
            {
                Utility.WriteLog("IWS ServiceControl Watcher failed : " + e.Message, EventLogType.Error);
            }
            #endregion
        }

        private void CheckLicence(Object sender, ElapsedEventArgs e)
        {
            // If the licence file is absent nothing changes, so plugins keep the state they
            // already have.
            string licencePath = Path.Combine(SettingsPath, "IWS.config");
            if (File.Exists(licencePath))
            {
                try
                {
                    string licenceBase64 = File.ReadAllText(licencePath);
                    // The file holds base64 of a length-prefixed gzip payload; that payload is the
                    // RSA ciphertext written as comma-separated byte values, which decrypts to a
                    // date in "dd.MM.yyyy." form with a trailing dot.
                    string data = DecompressString(licenceBase64);
                    string datumString = Decrypt(data);
                    DateTime datum = DateTime.ParseExact(datumString, "dd.MM.yyyy.", null);
                    // ParseExact gives midnight at the start of the named day, so the licence
                    // counts as expired as soon as that day begins.
                    if (DateTime.Now > datum && isLicenceValid)
                    {
                        isLicenceValid = false;
                        Utility.WriteLog("Licence expired on: " + datum.ToString("dd.MM.yyyy."), EventLogType.Information);
                        StopAllPlugins();
                    }
                    else if (DateTime.Now <= datum && !isLicenceValid)
                    {
                        isLicenceValid = true;
                        Utility.WriteLog("Valid licence found: " + datum.ToString("dd.MM.yyyy."), EventLogType.Information);
                        StartAllPlugins();
                    }
                }
                catch (Exception ec)
                {
                    // Any failure here, such as bad base64, a wrong key or a date in another
                    // format, is logged and leaves the plugins and isLicenceValid unchanged.
                    Utility.WriteLog("CheckLicence: " + ec.Message, EventLogType.Warning);
                }
            }
        }

        private void StartAllPlugins()
        {
            // Stops the running plugins first, so a restart does not leave the old instances
            // running beside the new ones.
            StopAllPlugins();
            Utility.LoadDllsFromFiles(dllsForLoadingFilePath, dllsDirPath);
            try
            {
                string path = Path.Combine(SettingsPath, AddedPluginsJSON);
                PluginList = Utility.ReadPluginListFromJSON(path);
                bool noEXC = true;
                // A null or empty list starts nothing and writes no summary message.
                if (PluginList != null && PluginList.Count > 0)
                {
                    foreach (PluginBase plugin in PluginList)
                    {
                        // Each start is isolated, so one failing plugin does not keep the rest
                        // from starting; noEXC records whether any failed and picks the summary
                        // message.
                        try
                        {
                            plugin.Start();
                        }
                        catch (Exception ex)
                        {
                            Utility.WriteLog("PLUGIN START ERROR " + plugin.PluginName + ": " + ex.Message, EventLogType.Error);
                            noEXC = false;
                        }
                    }
                    if (noEXC)
                        Utility.WriteLog("All plugins added and started.", EventLogType.Information);
                    else
                        Utility.WriteLog("Some plugins did not start.", EventLogType.Warning);
                }
            }
            catch (Exception ex)
            {
                Utility.WriteLog("StartAllPlugins : " + ex.Message, EventLogType.Error);
            }
        }

        private void StopAllPlugins()
        {
            try
            {
                bool noEXC = true;
                // PluginList is not cleared after stopping; the next StartAllPlugins call replaces
                // it.
                if (PluginList != null && PluginList.Count > 0)
                {
                    foreach (PluginBase plugin in PluginList)
                    {
                        try
                        {
                            plugin.Stop();
                        }
                        catch (Exception ex)
                        {
                            Utility.WriteLog("PLUGIN START ERROR " + plugin.PluginName + ": " + ex.Message, EventLogType.Error);
                            noEXC = false;
                        }
                    }
                    if (noEXC)
                        Utility.WriteLog("All plugins stopped. ", EventLogType.Information);
                    else
                        Utility.WriteLog("Some plugins did not stop. ", EventLogType.Warning);
                }
            }
            catch (Exception ex)
            {
                Utility.WriteLog("StopAllPlugins : " + ex.Message, EventLogType.Error);
            }
        }

        protected override void OnStop()
        {
            // Plugins stop before the watcher is released, so a control-file change during
            // shutdown can still trigger a restart until the watcher is disposed.
            StopAllPlugins();
            // OnStart makes a new control-file watcher.
            settingsListener?.Dispose();
            Utility.WriteLog("InfoWatcherStarter Stopped.", EventLogType.Information);
        }

        protected void UpdateLogSettings(IWSControl serviceControl)
        {
            // Null leaves Utility's logging settings unchanged.
            if (serviceControl == null)
                return;
            Utility.LoggingEnabled = serviceControl.EnableLogging;
            Utility.LoggingLevel = serviceControl.LoggingLevel;
        }

        // One change at a time: the restart's own write-back raises this event again, and that
        // pass must read the file after it is written.
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void OnServiceControlChanged(Object source, FileSystemEventArgs e)
        {
            try
            {
                string pathToFile = e.FullPath;

                // Exact, case-sensitive match of the file name against the configured control-file
                // name; events for other files in the folder are ignored.
                if (e.Name.Equals(ServiceControlJSON))
                {
                    if (File.Exists(pathToFile))
                    {
                        bool restartFileModified = false;
                        #region Reading ServiceControlJSON to determine if service need RESTART
                        FileInfo fInfo = new FileInfo(pathToFile);
                        // Waits while another process still holds the file, with 120 as the limit
                        // passed to Utility, so the read does not fail on a half-written file.
                        Utility.WaitWhileFileIsLocked(fInfo, false, 120);
                        using (StreamReader sr = File.OpenText(pathToFile))
                        {
                            JsonSerializer js = new JsonSerializer();
                            // Overwrites serviceControl with whatever the file holds; an empty
                            // file gives null, which skips both steps below.
                            serviceControl = (IWSControl)js.Deserialize(sr, typeof(IWSControl));
                            if (serviceControl != null)
                            {
                                UpdateLogSettings(serviceControl);
                            }
                            if (serviceControl != null && serviceControl.RestartService == true)
                            {
                                // The reader stays open during the restart; the write-back waits
                                // until the using block has closed the file, because
                                // File.CreateText needs to truncate it.
                                StartAllPlugins();
                                restartFileModified = true;
                            }
                        }
                        #endregion

                        #region Changing serviceControl.RestartService to false after restating plugins
                        // Writing RestartService=false raises Changed again; that pass reads false
                        // and does nothing, so one restart request costs one restart and one
                        // extra, idle pass.
                        if (restartFileModified)
                        {
                            fInfo = new FileInfo(pathToFile);
                            Utility.WaitWhileFileIsLocked(fInfo, false, 120);
                            // Truncates and rewrites the whole file from serviceControl, so only
                            // members that IWSControl serializes survive in it.
                            using (StreamWriter sw = File.CreateText(pathToFile))
                            {
                                serviceControl.RestartService = false;
                                JsonSerializer js = new JsonSerializer();
                                js.Serialize(sw, serviceControl);
                            }
                        }
                        #endregion
                    }
                }
            }
            catch (Exception ex)
            {
                Utility.WriteLog("IWS OnServiceControlChanged: " + ex.Message + ": \n InnerMessage: " + ex.InnerException?.Message, EventLogType.Warning);
            }
        }

        private void CreateServiceControlJSON()
        {
            try
            {
                string path = Path.Combine(SettingsPath, ServiceControlJSON);
                // A missing file is written with IWSControl's default values; an existing one is
                // only read, and a restart flag found in it is not acted on here.
                if (!File.Exists(path))
                {
                    using (StreamWriter sw = File.CreateText(path))
                    {
                        serviceControl = new IWSControl();
                        JsonSerializer js = new JsonSerializer();
                        js.Serialize(sw, serviceControl);
                        Utility.WriteLog("SERVICE 1 " + path, EventLogType.Warning);
                    }
                }
                else
                {
                    #region Reading ServiceControlJSON to determine if service need RESTART
                    FileInfo fInfo = new FileInfo(path);
                    Utility.WaitWhileFileIsLocked(fInfo, false, 120);
                    using (StreamReader sr = File.OpenText(path))
                    {
                        JsonSerializer js = new JsonSerializer();
                        // Leaves serviceControl null if the file is empty; the constructor's
                        // UpdateLogSettings call then does nothing.
                        serviceControl = (IWSControl)js.Deserialize(sr, typeof(IWSControl));
                    }
                    #endregion
                }
            }
            catch (Exception e)
            {
                Utility.WriteLog("Failed creating " + ServiceControlJSON + " : " + e.Message, EventLogType.Warning);
            }
        }

        /// <summary>
        /// Gzip base64 string Decompression
        /// </summary>
        public static string DecompressString(string compressedText)
        {
            // Layout after base64: four bytes holding the decompressed length as an Int32 in
            // machine byte order, then the gzip stream; a prefix of 11 gives an 11-byte output
            // buffer.
            byte[] gzBuffer = Convert.FromBase64String(compressedText);
            using (MemoryStream ms = new MemoryStream())
            {
                int msgLength = BitConverter.ToInt32(gzBuffer, 0);
                // Copies only the gzip data, skipping the four-byte length prefix.
                ms.Write(gzBuffer, 4, gzBuffer.Length - 4);

                byte[] buffer = new byte[msgLength];

                // Rewinds after the write so GZipStream reads the data from its first byte.
                ms.Position = 0;
                using (GZipStream zip = new GZipStream(ms, CompressionMode.Decompress))
                {
                    zip.Read(buffer, 0, buffer.Length);
                }

                // The whole buffer is decoded, so its length comes from the prefix and not from
                // the number of bytes Read returned.
                return Encoding.UTF8.GetString(buffer);
            }
        }

        /// <summary>
        /// RSA字符串解密
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public string Decrypt(string data)
        {
            var rsa = new RSACryptoServiceProvider();
            // Input is decimal byte values separated by commas, as in "12,0,255"; a value outside
            // 0 to 255 or a non-number makes Convert.ToByte throw, which CheckLicence logs.
            var dataArray = data.Split(new char[] { ',' });
            byte[] dataByte = new byte[dataArray.Length];
            byte[] decryptedData;
            for (int i = 0; i < dataArray.Length; i++)
            {
                dataByte[i] = Convert.ToByte(dataArray[i]);
            }

            rsa.FromXmlString(_privateKey);
            // False selects PKCS#1 v1.5 padding rather than OAEP, so the data must have been
            // encrypted with that padding and the matching public key.
            decryptedData = rsa.Decrypt(dataByte, false);

            // UnicodeEncoding reads the plaintext as little-endian UTF-16, so the licence date
            // must have been encoded the same way before encryption.
            return _encoder.GetString(decryptedData);
        }

        protected override void Dispose(bool disposing)
        {
            // Releases the designer container when one exists, then lets ServiceBase release its
            // own resources.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sets the name the service control manager knows the service by; it matches the
        /// ServiceName that ProjectInstaller registers.
        /// </summary>
        private void InitializeComponent()
        {
            this.ServiceName = "InfoWatcherStarter";
        }
    }
}
