/*
 * Settings for the folder watcher, persisted as JSON by SettingsBase. The defaults react only to
 * created files and accept every extension. No action runs until FunctionName and FunctionParams
 * are set.
 */
using InfoAPILib;
using System.Collections.Generic;

namespace PluginsLib.Settings
{
    public class FolderWatcherSettings : SettingsBase
    {
        public string SourceFolder = "";
        public List<string> FileExtensions = new List<string>();
        public string FunctionName = "";
        /// <summary>
        /// Positional arguments for the method named in FunctionName, passed as they are to the
        /// reflective call.
        /// </summary>
        public object[] FunctionParams = null;
        public bool OnDeleted = false;
        public bool OnCreated = true;
        public bool OnRenamed = false;

        public FolderWatcherSettings(string pSettingsPath, string pSettingsName) : base(pSettingsPath,pSettingsName)
        {
                    
        }
    }
    
}
