/*
 * Holds three mutable settings that default to no restart, logging on, and level 3.
 */
namespace Portable
{
    public class IWSControl
    {
        public bool RestartService=false;
        public bool EnableLogging = true;
        public int LoggingLevel = 3;
    }
}
