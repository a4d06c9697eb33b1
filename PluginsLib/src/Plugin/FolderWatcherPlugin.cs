/*
 * Watches the configured source folder and, for each created or renamed file whose extension
 * passes the settings, waits until the file is no longer locked. It then calls a public method of
 * Functions chosen by name in the settings, with the settings' parameter list. Start re-reads the
 * JSON settings on every call, so values saved since construction take effect on the next start.
 * Stop unhooks the handlers and disposes the watcher. The triggering event reaches the invoked
 * method only through the static Functions.FileArgs field, which is set just before the call.
 * Deleted events are only logged.
 */
using FolderWatcherLib.Classes;
using PluginsLib.Forms;
using PluginsLib.Settings;
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using static System.Environment;

namespace PluginsLib.Plugin
{

    public class FolderWatcherPlugin : PluginBase
    {
        FileSystemWatcher watcher;
        FolderWatcherSettings Settings;
        public FolderWatcherPlugin(string pSettingsPath, string pPluginName) : base(pSettingsPath, pPluginName)
        {
            // The first instance only supplies the path and name that ReadFromJSON needs. When the
            // file is missing or unreadable, ReadFromJSON returns that same instance with its
            // field defaults.
            Settings = new FolderWatcherSettings(SettingsPath,PluginName);
            Settings = (FolderWatcherSettings)Settings.ReadFromJSON();
        }

        public override void Start()
        {
            // Reading again here means a stop followed by a start picks up settings changed on
            // disk in between.
            Settings = (FolderWatcherSettings)Settings.ReadFromJSON();
            watcher = new FileSystemWatcher();
            watcher.Path = Settings.SourceFolder;

            /* Watch for changes in LastAccess and LastWrite times, and 
               the renaming of files or directories. */
           

            watcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.LastWrite | NotifyFilters.LastAccess ;

            // Every name is reported here; extension filtering happens later in
            // IsSupportedExtension, because the settings hold a list of extensions rather than one
            // pattern.
            watcher.Filter = "*";


            // Add event handlers.
            if (Settings.OnCreated)
            {
                watcher.Created -= new FileSystemEventHandler(OnCreated);
                watcher.Created += new FileSystemEventHandler(OnCreated);
            }
            if (Settings.OnDeleted)
            {
                watcher.Deleted -= new FileSystemEventHandler(OnDeleted);
                watcher.Deleted += new FileSystemEventHandler(OnDeleted);
            }

            if (Settings.OnRenamed)
            {
                // Renamed events go to the same handler as created ones. RenamedEventArgs derives
                // from FileSystemEventArgs, so FullPath and Name carry the new name and a renamed
                // file is processed like a new one.
                watcher.Renamed -= new RenamedEventHandler(OnCreated);
                watcher.Renamed += new RenamedEventHandler(OnCreated);
            }
            
            // Watcher failures are logged whatever the flags say, for example an internal buffer
            // overflow when many changes arrive at once.
            watcher.Error += new ErrorEventHandler(Watcher_Error);
            // Events start only after this line, so all the handlers above are attached before the
            // first event can arrive.
            watcher.EnableRaisingEvents = true;


            Utility.WriteLog(PluginName + " Started.", EventLogType.Information);

        }
        public override void Stop()
        {
            // Stop called before any Start finds watcher null and does nothing.
            if (watcher != null && Settings != null)
            {
                // The same flags that chose which handlers Start attached decide which ones are
                // removed here.
                if (Settings.OnCreated)
                {
                    watcher.Created -= new FileSystemEventHandler(OnCreated);
                }
                if (Settings.OnDeleted)
                {
                    watcher.Deleted -= new FileSystemEventHandler(OnDeleted);
                }

                if (Settings.OnRenamed)
                {
                    watcher.Renamed -= new RenamedEventHandler(OnCreated);
                }
                watcher.EnableRaisingEvents = false;
                watcher.Dispose();
            }
        }

        private void Watcher_Error(object sender, ErrorEventArgs e)
        {
            Utility.WriteLog(PluginName + " FileWatcher ERROR: " + e.GetException().Message, EventLogType.Error);
        }

        /// <summary>
        /// Runs on a thread-pool thread for each event. The catch covers the lock wait and the
        /// reflective call, so a bad FunctionName or failing action is logged rather than thrown.
        /// Reflection wraps the method's own exception, which is why the inner message is logged
        /// too.
        /// </summary>
        private void OnCreated(object source, FileSystemEventArgs e)
        {
            try
            {
                Utility.WriteLog(PluginName + " file added: " + e.FullPath, EventLogType.Details);
                var fullPath = e.FullPath;
                if (IsSupportedExtension(fullPath))
                {
                    var path = fullPath;
                    FileInfo fileInfo = new FileInfo(path);

                    // At most 120 s; a file still locked then makes the action below fail and be logged.
                    int waited = 0;
                    // The count is checked only while the file is locked. Waited runs through
                    // 0..239 and then fails the test at 240, so there are at most 240 sleeps, and
                    // a LOCKED line is logged after each one.
                    while (Utility.IsFileLocked(fileInfo) && waited++ < 240)
                    {
                        System.Threading.Thread.Sleep(500);
                        Utility.WriteLog(PluginName + " : file " + path + " LOCKED", EventLogType.Details);
                    }
                    // Fajl nije zakljucan za XXXX milisekundi pokusava se akcija.
                    Functions.FileArgs = e;
                    Type funcType = typeof(Functions);
                    // GetMethod by name finds public methods only, so private helpers in Functions
                    // cannot be chosen. A missing name gives null and the Invoke below then throws
                    // into the catch.
                    MethodInfo mInfo = funcType.GetMethod(Settings.FunctionName);
                    // The target is ignored for static methods. FunctionParams must match the
                    // method's parameters in count and order. Every public method in Functions
                    // takes strings, so for Move the settings would hold one string, the
                    // destination folder.
                    mInfo.Invoke(this, Settings.FunctionParams);
                }
                
            }
            catch (Exception ex)
            {
                Utility.WriteLog(PluginName+" : " + ex.Message+" : \n InnerMessage: " + ex.InnerException?.Message, EventLogType.Error);
            }
        }
        /// <summary>
        /// An empty list accepts every file. Otherwise a file passes when its lowercased name ends
        /// with any lowercased entry, so ".XML" matches "a.xml", and "xml" also matches "axml".
        /// </summary>
        private bool IsSupportedExtension(string FileName)
        {
            if (Settings.FileExtensions.Count == 0)
            {
                return true;
            }
            else
            {
                bool supported = false;
                foreach (string strExtension in Settings.FileExtensions)
                {
                    if (FileName.ToLower().EndsWith(strExtension.ToLower()))
                    {
                        supported = true;
                        break;
                    }
                }
                return supported;
            }
        }
        private void OnDeleted(object source, FileSystemEventArgs e) =>
            Utility.WriteLog($"File: {e.FullPath} {e.ChangeType}", EventLogType.Details);

        /// <summary>
        /// The form gets the live Settings instance, so whatever it changes in that object is what
        /// this plugin holds.
        /// </summary>
        public override UserControl GetForm()
        {
            FolderWatcherForm userControl = new FolderWatcherForm(Settings);
            return userControl;
        }
    }
}
