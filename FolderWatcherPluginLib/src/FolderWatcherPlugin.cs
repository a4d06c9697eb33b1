/*
 * Watches one folder with a FileSystemWatcher and runs a configured method of Functions, looked up
 * by name via reflection, for files that pass the extension, name-prefix and name-suffix filters.
 * The constructor loads FolderWatcherSettings. Start re-reads them, hooks assembly resolution and
 * subscribes only the handlers the settings enable. Stop undoes this. Each event is handled on its
 * own task. Repeat events for the same path within a short window are dropped using the shared
 * LastUsedFile/LastUsedFileTime pair.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PluginsLib.Classes;
using PluginsLib.Interfaces;
using PluginsLib.Plugin;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace FolderWatcherPluginLib
{
    /// <summary>
    /// CLASS: FolderWatcherPlugin
    /// Monitors a folder with System.IO.FileSystemWatcher events subscription:: Created, Deleted, Renamed.
    /// Classname and DLLname must be the same
    /// </summary>
    public class FolderWatcherPlugin : PluginBase, IForm
    {
        /// <summary>
        /// Null until Start runs and again after Stop, which is how Stop knows there is anything to
        /// release.
        /// </summary>
        private FileSystemWatcher watcher;
        private FolderWatcherSettings Settings;

        /// <summary>
        /// Path of the most recently accepted event, null until the first one; paired with
        /// LastUsedFileTime to drop repeats.
        /// </summary>
        private FileInfo LastUsedFile;
        private DateTime LastUsedFileTime;
        /// <summary>
        /// 500 ms debounce window: a second event for the same full path arriving within it is
        /// ignored.
        /// </summary>
        private TimeSpan delay = new TimeSpan(0,0,0,0,500);
        /// <summary>
        /// Events run on parallel tasks, so the check and update of the last file happen under this lock.
        /// </summary>
        private readonly object lastUsedFileLock = new object();

        /// <summary>
        ///  CONSTRUCTOR: FolderWatcherPlugin
        /// Classname and DLLname must be the same
        /// </summary>
        /// <param name="pSettingsPath">If running from CoreDLL version:  FolderWatcherPluginLib.dll will be in SettingsPath\DLL \ directory </param>
        public FolderWatcherPlugin(string pSettingsPath, string pPluginName) : base(pSettingsPath, pPluginName)
        {
            // A first instance is built only to carry the path and name that ReadFromJSON needs;
            // its result, cast back, replaces it.
            Settings = new FolderWatcherSettings(SettingsPath, PluginName);
            Settings = (FolderWatcherSettings)Settings.ReadFromJSON(); // read from SettingsPath
        }

        /// <summary>
        /// EventHandler LoadDLLAtRunTime :  called when running CoreDLL - from a different location as plugin must be in SettingsPath\DLL \ directory 
        /// </summary>
        private Assembly LoadDLLAtRunTime(object sender, ResolveEventArgs args)
        {
            try
            {
                string SettingsDLLPath = Path.Combine(this.SettingsPath, "DLL");
                // Only the simple name of the requested assembly is used, so a request for
                // "Newtonsoft.Json, Version=..., Culture=..." looks for
                // SettingsPath\DLL\Newtonsoft.Json.dll whatever version was asked for.
                string assemblyPath = Path.Combine(SettingsDLLPath, new AssemblyName(args.Name).Name + ".dll");
                // Returning null lets the runtime continue with its normal resolution failure
                // instead of throwing here.
                if (!File.Exists(assemblyPath)) return null;
                Assembly MyAssembly = Assembly.LoadFrom(assemblyPath);
                return MyAssembly;
            }
            catch (Exception ex)
            {
                Utility.WriteLog(this.PluginName + " LoadDLLAtRunTime ERROR: " + ex.Message, EventLogType.Error);
                return null;
            }
        }

        /// <summary>
        /// START event to start a plugin. CoreDLL / MediaServer will invoke this method to start a new plugin. 
        /// </summary>
        public override void Start()
        {
            //-- to prevent DLL problems
            AppDomain currentDomain = AppDomain.CurrentDomain;
            // Hooked before the watcher and handlers are set up, so dependencies resolved while
            // events run can be found in the DLL folder.
            currentDomain.AssemblyResolve += new ResolveEventHandler(LoadDLLAtRunTime);

            // Settings are read again so changes saved since construction, for example from the
            // settings form, take effect on each Start.
            Settings = (FolderWatcherSettings)Settings.ReadFromJSON(); //re-read parametters

            this.watcher = new FileSystemWatcher(); //create watcher object
            // Setting Path to a folder that does not exist throws, and Start has no catch, so the
            // error reaches the caller before any handler is attached.
            this.watcher.Path = Settings.SourceFolder; //monitor root folder only

            // Watch for changes in LastAccess and LastWrite times, and the renaming of files or directories.
            this.watcher.NotifyFilter = NotifyFilters.LastAccess | NotifyFilters.LastWrite | NotifyFilters.FileName | NotifyFilters.DirectoryName;


            // Created, Deleted and Renamed depend on the FileName and DirectoryName flags, while
            // LastAccess and LastWrite matter only for Changed events.
            this.watcher.Filter = "*";  // Watch all files.

            // Add event handlers.
            if (Settings.OnCreated)
            {
                this.watcher.Created -= new FileSystemEventHandler(OnCreated);
                this.watcher.Created += new FileSystemEventHandler(OnCreated);
            }

            if (Settings.OnDeleted)
            {
                this.watcher.Deleted -= new FileSystemEventHandler(OnDeleted);
                this.watcher.Deleted += new FileSystemEventHandler(OnDeleted);
            }

            if (Settings.OnRenamed)
            {
                this.watcher.Renamed -= new RenamedEventHandler(OnCreated);
                // Renames go through the creation pipeline; RenamedEventArgs derives from
                // FileSystemEventArgs and its FullPath is the new name, so the renamed file is
                // filtered and processed as if just added.
                this.watcher.Renamed += new RenamedEventHandler(OnCreated);
            }

            // Event handler for error logging.
            this.watcher.Error -= new ErrorEventHandler(Watcher_Error);
            this.watcher.Error += new ErrorEventHandler(Watcher_Error);
            
            // Enabled last so that no event can fire before every handler the settings ask for is
            // attached.
            this.watcher.EnableRaisingEvents = true; // Begin watching.

            Utility.WriteLog(this.PluginName + " Started.", EventLogType.Information);
        }

        /// <summary>
        /// STOP Initializes Stopping a plugin. CoreDLL / MediaServer will invoke this method to halt a plugin. 
        /// </summary>
        public override void Stop()
        {
            if (watcher != null)
            {
                watcher.Changed -= new FileSystemEventHandler(OnChanged);
                watcher.Created -= new FileSystemEventHandler(OnCreated);
                watcher.Deleted -= new FileSystemEventHandler(OnDeleted);
                watcher.Renamed -= new RenamedEventHandler(OnCreated);
                // Delegates compare equal by target and method, so removing a new delegate built
                // from the same method detaches the one added in Start.
                AppDomain.CurrentDomain.AssemblyResolve -= new ResolveEventHandler(LoadDLLAtRunTime);
                watcher.EnableRaisingEvents = false;
                watcher.Dispose();
                watcher = null;
            }
        }

        private void Watcher_Error(object sender, ErrorEventArgs e)
        {
            Utility.WriteLog(this.PluginName + " FileWatcher ERROR: " + e.GetException().Message, EventLogType.Error);
        }

        /// <summary>
        ///  EVENT HANDLER: OnCreated used on fileSystermWatcher.Event
        /// </summary>
        private void OnCreated(object source, FileSystemEventArgs e)
        {
            // Work runs on a pool task so the watcher's callback returns at once; several events
            // may therefore be processed in parallel.
            Task.Run(() =>
            {
                try
                {
                    string path = e.FullPath;
                    FileInfo fileInfo = new FileInfo(path);
                    TimeSpan difference = new TimeSpan(0);
                    // Only the debounce check-and-update is locked; filtering, waiting and the
                    // reflective call run outside it so one slow file does not block others.
                    lock (lastUsedFileLock)
                    {
                        if (LastUsedFile == null)
                        {
                            LastUsedFile = fileInfo;
                            LastUsedFileTime = DateTime.Now;
                        }
                        else
                        {
                            DateTime now = DateTime.Now;
                            difference = now - LastUsedFileTime;
                            // Example: events for C:\in\a.txt at 0 ms and 300 ms, so the second is
                            // dropped (300 < 500); another at 600 ms is processed and resets the
                            // timestamp. An event for a different path is always processed.
                            if ((LastUsedFile.FullName == fileInfo.FullName) && (difference < delay))
                            {
                                // samo se prepisuje file, ne dodaje se nista novo
                                return;
                            }
                            else
                            {
                                LastUsedFile = fileInfo;
                                LastUsedFileTime = DateTime.Now;
                            }
                        }
                    }

                    // difference stays zero for the very first event, since no earlier timestamp
                    // exists.
                    Utility.WriteLog($"{e.FullPath } FILE ADDED + razlika: " + difference.ToString(), EventLogType.Information);
                    if (IsSupportedFile(path))
                    {
                        //-- wait while file is being added --
                        Utility.WaitWhileFileIsLocked(fileInfo, true, 120);

                        //--- IF SUPPORTED, DO SOMETHING ---
                        Functions functions = new Functions(e);
                        Type thisType = typeof(Functions);
                        // GetMethod finds a public method by name; if FunctionName matches none it
                        // returns null, and the next line throws, which the catch below logs.
                        MethodInfo methodInfo = thisType.GetMethod(Settings.FunctionName);
                        // FunctionParams must match the target method's parameters in count and
                        // type; exceptions thrown inside the target arrive wrapped, which is why
                        // the catch also logs InnerException.
                        methodInfo.Invoke(functions, Settings.FunctionParams);
                    }
                    else
                    {
                        Utility.WriteLog($"{e.FullPath } FILE NOT SUPPORTED", EventLogType.Information);
                    }
                }
                catch (Exception ex)
                {
                    Utility.WriteLog($"{this.PluginName} : " + ex.Message + " : \n InnerMessage: " + ex.InnerException?.Message, EventLogType.Error);
                }
            });

        }

        /// <summary>
        ///  EVENT HANDLER: OnChanged used on fileSystemWatcher.Event
        /// </summary>
        private void OnChanged(object source, FileSystemEventArgs e)
        {
            Task.Run(() =>
            {
                try
                {
                    string path = e.FullPath;
                    FileInfo fileInfo = new FileInfo(path);
                    TimeSpan difference = new TimeSpan(0);
                    // Same debounce as OnCreated but the shared fields are read and written here
                    // without taking lastUsedFileLock.
                    if (LastUsedFile == null)
                    {
                        LastUsedFile = fileInfo;
                        LastUsedFileTime = DateTime.Now;
                    }
                    else
                    {
                        DateTime now = DateTime.Now;
                        difference = now - LastUsedFileTime;
                        if ((LastUsedFile.FullName == fileInfo.FullName) && (difference < delay))
                        {
                            // samo se prepisuje file, ne dodaje se nista novo
                            return;
                        }
                        else
                        {
                            LastUsedFile = fileInfo;
                            LastUsedFileTime = DateTime.Now;
                        }
                    }

                    Utility.WriteLog($"{e.FullPath } FILE CHANGED + razlika: " + difference.ToString(), EventLogType.Information);

                    if (IsSupportedFile(path))
                    {
                        //-- wait while file is being added --
                        Utility.WaitWhileFileIsLocked(fileInfo, true, 120);

                        //--- IF SUPPORTED, DO SOMETHING ---
                        Functions functions = new Functions(e);
                        Type thisType = typeof(Functions);
                        MethodInfo methodInfo = thisType.GetMethod(Settings.FunctionName);
                        methodInfo.Invoke(functions, Settings.FunctionParams);
                    }
                    else
                    {
                        Utility.WriteLog($"{e.FullPath } FILE NOT SUPPORTED", EventLogType.Information);
                    }
                }
                catch (Exception ex)
                {
                    Utility.WriteLog($"{this.PluginName} : " + ex.Message + " : \n InnerMessage: " + ex.InnerException?.Message, EventLogType.Error);
                }
            });
        }

        /// <summary>
        /// All three filters must pass; an empty list counts as passing. Example: extensions
        /// [".jpg"], prefixes ["img"], no suffixes; C:\in\IMG_01.JPG passes all three.
        /// </summary>
        private bool IsSupportedFile(string FileName)
        {
            bool isSupported = true;
            isSupported &= IsSupportedExtension(FileName);
            isSupported &= StartsWith(FileName);
            isSupported &= EndsWith(FileName);
            return isSupported;
        }

        private bool StartsWith(string FileName)
        {
            if (Settings.NameStartsWithFilter.Count > 0)
            {
                foreach (var PreFix in Settings.NameStartsWithFilter)
                {
                    // Only the file name without directory and extension is compared, trimmed and
                    // upper-cased on both sides, so "IMG_01" matches prefix " img".
                    string fileName = Path.GetFileNameWithoutExtension(FileName);
                    if (fileName.Trim().ToUpper().StartsWith(PreFix.Trim().ToUpper())) return true;
                }
                return false;
            }
            else return true;
        }
        private bool EndsWith(string FileName)
        {
            if (Settings.NameEndsWithFilter.Count > 0)
            {
                foreach (var PreFix in Settings.NameEndsWithFilter)
                {
                    string fileName = Path.GetFileNameWithoutExtension(FileName);
                    // As in StartsWith the extension is stripped first, so suffix "_01" matches
                    // IMG_01.JPG but a suffix that includes the extension never does.
                    if (fileName.Trim().ToUpper().EndsWith(PreFix.Trim().ToUpper())) return true;
                }
                return false;
            }
            else return true;
        }

        private bool IsSupportedExtension(string FileName)
        {
            if (Settings.FileExtensions.Count == 0) 
            {
                return true;
            }

            bool isSupported = false;
            foreach (string ext in Settings.FileExtensions)
            {
                // Compares against the end of the whole path, lower-cased, so ".JPG" and ".jpg"
                // both match.
                if (FileName.ToLower().EndsWith(ext.ToLower()))
                {
                    isSupported = true;
                    break;                    
                }
            }

            return isSupported;
        }

        /// <summary>
        ///  EVENT HANDLER: OnDeleted used on fileSystermWatcher.Event
        /// </summary>
        private void OnDeleted(object source, FileSystemEventArgs e)
        {
            // Deletions are only logged; no filter or configured function is applied.
            Utility.WriteLog(string.Format("File: {0} {1}", e.FullPath, e.ChangeType), EventLogType.Information);
        }

        /// <summary>
        /// GetForm() - returns Settings usercontrol dialog
        /// </summary>
        public override System.Windows.Forms.UserControl GetForm()
        {
            // The form is given this plugin's current Settings instance rather than a newly read
            // one.
            FolderWatcherForm form = new FolderWatcherForm(this.Settings);
            return form;
        }
    }

    /// <summary>
    /// CLASS:FolderWatcherSettings - Plugin Settings
    /// Classname and DLLname must be the same
    /// </summary>
    public class FolderWatcherSettings : PluginsLib.Settings.SettingsBase
    {
        public string SourceFolder = "";
        public System.Collections.Generic.List<string> FileExtensions = new System.Collections.Generic.List<string>();
        public System.Collections.Generic.List<string> NameStartsWithFilter = new System.Collections.Generic.List<string>();
        public System.Collections.Generic.List<string> NameEndsWithFilter = new System.Collections.Generic.List<string>();

        public string FunctionName = "";
        /// <summary>
        /// Left null unless set in the JSON; passed as the argument array to the reflective call.
        /// </summary>
        public object[] FunctionParams;

        public bool OnDeleted = false;
        /// <summary>
        /// With the defaults only creation events are handled; deletion and rename events need
        /// these flags turned on.
        /// </summary>
        public bool OnCreated = true;
        public bool OnRenamed = false;
        public FolderWatcherSettings(string pSettingsPath, string pSettingsName) : base(pSettingsPath, pSettingsName)
        {
        }
    }
}
