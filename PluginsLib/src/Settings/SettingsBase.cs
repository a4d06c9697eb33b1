/*
 * Base for plugin settings. It saves public fields to "<SettingsName>.json" in SettingsPath with
 * Json.NET and loads them back into an object of the runtime type. SaveToJSON creates the folder
 * if needed and overwrites the file. Both methods log failures instead of throwing.
 */
using PluginsLib.Classes;
using Newtonsoft.Json;
using PluginsLib.Settings;
using System;
using System.IO;

namespace PluginsLib.Settings
{
    public class SettingsBase
    {
        public string SettingsPath;
        public string SettingsName ;
        protected SettingsBase(string pSettingsPath, string pSettingsName)
        {
            SettingsPath = pSettingsPath;
            SettingsName = pSettingsName;
        }

        public void SaveToJSON()
        {
            try
            {
                if (!Directory.Exists(SettingsPath))
                {
                    Directory.CreateDirectory(SettingsPath);
                    Utility.WriteLog("Directory created: " + SettingsPath, EventLogType.Details);
                }
                string jsonfile = Path.Combine(SettingsPath, SettingsName + ".json");
                using (StreamWriter file = File.CreateText(jsonfile))
                {
                    Utility.WriteLog("JSON created: " + jsonfile, EventLogType.Details);
                    JsonSerializer serializer = new JsonSerializer();
                    // The runtime type is serialized, so subclass fields are included, along with
                    // SettingsPath and SettingsName themselves.
                    serializer.Serialize(file, this);
                }
            }
            catch (Exception ex)
            {
                Utility.WriteLog("SaveToJSON EXC: " + ex.Message,EventLogType.Error);
            }
            
            
        }
        /// <summary>
        /// Returns this instance if the file is missing or in case of exception
        /// </summary>
        public object ReadFromJSON()
        {
            try
            {
                var settingsType = this.GetType();

                string jsonfile = Path.Combine(SettingsPath, SettingsName + ".json");
                if (File.Exists(jsonfile))
                {
                    using (StreamReader file = File.OpenText(jsonfile))
                    {
                        JsonSerializer serializer = new JsonSerializer();
                        // This returns a new object rather than filling this one, so callers must
                        // use the return value, as the plugins do with their casts.
                        return serializer.Deserialize(file, settingsType);
                    }
                }
                return this;
            }
            catch (Exception ex)
            {
                Utility.WriteLog("ReadFromJSON EXC: " + ex.Message, EventLogType.Error);
            }
            // Reached after a logged failure; the caller then keeps this instance with its current
            // values.
            return this;
        }
    }
}
