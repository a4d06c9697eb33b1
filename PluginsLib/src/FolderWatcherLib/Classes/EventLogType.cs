/*
 * Five event log levels, declared in order from CardinalError to Details.
 */
namespace FolderWatcherLib.Classes
{
    public enum EventLogType
    {
        CardinalError,
        Error,
        Warning,
        Information,
        Details,

    }
}
