/*
 * A plain class of three public mutable fields, defaulting to false, true and 3.
 */
using System.Configuration.Install;

namespace InfoWatcherStarter
{
    public class ServiceControl
    {
        public bool RestartService = false;
        public bool EnableLogging = true;
        public int LoggingLevel = 3;
    }
}
