/*
 * Holds the folder watcher's static helpers for logging, plugin creation and file checks. WriteLog
 * sends a message to the event log when one is set, or else to a message box when WinFormsApp is
 * true. ReadPluginListFromJSON reads a JSON list of plugin entries and creates each plugin through
 * CreatePluginInstance. GetAvailablePlugNames lists plugin classes that can be offered by name,
 * and IsFileLocked tests whether a file can be opened exclusively. Callers set the static logging
 * fields before logging.
 */
using FolderWatcherLib.Classes;
using Newtonsoft.Json;
using PluginsLib.Classes;
using PluginsLib.Plugin;
using PluginsLib.Settings;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using static System.Environment;

namespace FolderWatcherLib.Classes
{
    public static class Utility
    {
        /// <summary>
        /// Each entry written to the event log takes the current value as its event ID, then the
        /// value is incremented.
        /// </summary>
        public static int eventID = 0;
        public static EventLog EventLog;
        public static bool LoggingEnabled = true;
        public static bool WinFormsApp = false;
        /// <summary>
        /// The default of 3 writes Information, Warning, Error and CardinalError, but drops Details
        /// (4) unless this is raised to 4.
        /// </summary>
        public static int LoggingLevel = 3;
        public static string LOG = "";
        public static void WriteLog(string pMessage, EventLogType pLogType)
        {
            // When LoggingEnabled is false, or there is no event log and WinFormsApp is false, the
            // message is dropped with no output.
            if (LoggingEnabled && EventLog != null)
            {
                switch (pLogType)
                {
                    case EventLogType.Details:
                        if ((int)pLogType <= LoggingLevel)
                            EventLog.WriteEntry(pMessage, EventLogEntryType.Information, eventID++);
                        break;
                    case EventLogType.Information:
                        if ((int)pLogType <= LoggingLevel)
                            EventLog.WriteEntry(pMessage, EventLogEntryType.Information, eventID++);
                        break;
                    case EventLogType.Warning:
                        if ((int)pLogType <= LoggingLevel)
                            EventLog.WriteEntry(pMessage, EventLogEntryType.Warning, eventID++);
                        break;
                    case EventLogType.CardinalError:
                        if ((int)pLogType <= LoggingLevel)
                            EventLog.WriteEntry(pMessage, EventLogEntryType.Error, eventID++);
                        break;
                    case EventLogType.Error:
                        if ((int)pLogType <= LoggingLevel)
                            EventLog.WriteEntry(pMessage, EventLogEntryType.Error, eventID++);
                        break;
                }
            }
            // ne logujemo u eventlog ako se ne radi o servisu 
            else if (LoggingEnabled == true && WinFormsApp == true)
            {
                // Messages are appended without a separator.
                LOG += pMessage;
                MessageBox.Show(pMessage);
            }
        }

        public static PluginBase CreatePluginInstance(SerializablePlugin pSerPlugin)
        {
            // The assembly-qualified name limits lookup to the PluginsLib.Plugin namespace in the
            // PluginsLib assembly; for example, ClassName "X" becomes "PluginsLib.Plugin.X,
            // PluginsLib".
            string NSClassName = @"PluginsLib.Plugin."+pSerPlugin.ClassName+ ", PluginsLib";
            Type type = System.Type.GetType(NSClassName);
            // Type.GetType with a single string argument returns null rather than throwing when
            // the type cannot be resolved.
            if (type == null)
                return null;
            // The type needs a constructor taking (settings path, plugin name) in that order, or
            // Activator.CreateInstance throws.
            var constructorParams = new object[]{pSerPlugin.SettingsPath, pSerPlugin.PluginName};
            PluginBase objFromReflection = (PluginBase)Activator.CreateInstance(type, constructorParams);
            return objFromReflection;
        }
        public static List<PluginBase> ReadPluginListFromJSON(string pPath)
        {
            List<PluginBase> PluginList = new List<PluginBase>();
            try
            {
                if (File.Exists(pPath))
                {
                    using (StreamReader file = File.OpenText(pPath))
                    {
                        JsonSerializer serializer = new JsonSerializer();
                        var auxList = new List<SerializablePlugin>();
                        auxList = (List<SerializablePlugin>)serializer.Deserialize(file, auxList.GetType());
                        // An entry whose class cannot be found adds a null element to the list
                        // instead of being skipped.
                        foreach (var item in auxList)
                        {
                            // Vrsi se kreiranje instanci na generican nacin koristeci reflection
                            // u suproptnom moralo bi se navesti PluginABC.PluginXYZ i dodati using
                            // da bi se pozvao konstruktor za kreiranje instance u reflection-u
                            // Ovako se dobija genericka instanca, popunjena vrednostima iz JSON fajla
                            PluginList.Add(Utility.CreatePluginInstance(item));
                        }
                        return PluginList;                        
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog("ReadPluginListFromJSON: " + ex.Message, EventLogType.Error);
            }

            // Null is returned both when the file does not exist and when deserializing or
            // creating a plugin throws, which is logged as an Error.
            return null;
        }
        /// <summary>
        /// Vraca listu naziva plugin-ova
        /// Svi pluginovi moraju biti u DOM-u (trenutji domen aplikacije)
        /// </summary>
        public static string[] GetAvailablePlugNames()
        {
            Type baseType = typeof(PluginBase);
            Assembly asmb = baseType.Assembly;

            // Only PluginsLib's own assembly is searched, and only direct subclasses of PluginBase
            // are listed, so classes in other loaded DLLs or deeper descendants are not included.
            var ptypes = asmb.GetTypes().
                         Where(t => t.BaseType == baseType);
            List<string> pluginNamesList = new List<string>();
            foreach (Type item in ptypes)
            {
                pluginNamesList.Add(item.Name);
            }
            string[] pluginNames = pluginNamesList.ToArray();
            return pluginNames;
    }
        public static bool IsFileLocked(FileInfo file)
        {
            FileStream stream = null;

            try
            {
                // Asking for ReadWrite access with FileShare.None fails while any other handle to
                // the file is open, and every IOException counts as locked.
                stream = file.Open(FileMode.Open, FileAccess.ReadWrite, FileShare.None);
            }
            catch (IOException)
            {
                //the file is unavailable because it is:
                //still being written to
                //or being processed by another thread
                //or does not exist (has already been processed)
                return true;
            }
            finally
            {
                if (stream != null)
                    stream.Close();
            }

            //file is not locked
            return false;
        }
    }
}
