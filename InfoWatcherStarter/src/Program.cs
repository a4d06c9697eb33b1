/*
 * Process entry point: builds the single InfoWatcherStarter service, whose constructor reads the
 * settings, and hands it to ServiceBase.Run, which blocks while the service control manager drives
 * it.
 */
using System.ServiceProcess;
using System.Configuration.Install;
using PluginsLib.Classes;

namespace InfoWatcherStarter
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[]
            {
                new InfoWatcherStarter()
            };
            ServiceBase.Run(ServicesToRun);
        }
    }
}
