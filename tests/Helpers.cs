using System;
using System.IO;
using System.Threading;
using PluginsLib.Classes;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace InfoWatcher.Tests
{
    /// <summary>
    /// Shared test helpers: fresh folders, waiting for a condition, and capturing what Utility.WriteLog writes.
    /// </summary>
    static class Helpers
    {
        public static string NewDir(string pName)
        {
            string dir = Path.Combine("/tmp/iws-tests", pName + "-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static bool WaitFor(Func<bool> pCondition, int pMilliseconds = 10000)
        {
            for (int waited = 0; waited < pMilliseconds; waited += 100)
            {
                if (pCondition())
                    return true;
                Thread.Sleep(100);
            }
            return pCondition();
        }

        /// <summary>
        /// With no EventLog set, WriteLog writes to the console; this returns what it writes from now on.
        /// </summary>
        public static StringWriter CaptureLog()
        {
            Utility.EventLog = null;
            Utility.WinFormsApp = false;
            Utility.LoggingEnabled = true;
            Utility.LoggingLevel = 4;
            StringWriter writer = new StringWriter();
            Console.SetOut(TextWriter.Synchronized(writer));
            return writer;
        }

        /// <summary>
        /// Writes a file elsewhere and moves it into the folder, so a watcher sees it whole.
        /// </summary>
        public static string DropFile(string pFolder, string pName, string pText)
        {
            string temp = Path.Combine("/tmp/iws-tests", Guid.NewGuid().ToString("N"));
            File.WriteAllText(temp, pText);
            string target = Path.Combine(pFolder, pName);
            File.Move(temp, target);
            return target;
        }
    }
}
