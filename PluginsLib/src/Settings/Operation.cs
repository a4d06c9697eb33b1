/*
 * File operations a setting can name: copy, move, delete, rename.
 */
namespace PluginsLib.Settings
{
    public enum Operation
    {
        Copy,
        Move,
        Delete,
        Rename
    }
}
