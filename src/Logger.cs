/*
 * Forwards info, warning and error messages to Zen's logger for the Plugin type.
 */
namespace ZenConstruction;

internal static class Logger
{
    public static void Info(object msg) => Zen.Logging<Plugin>.Info(msg);
    public static void Warning(object msg) => Zen.Logging<Plugin>.Warning(msg);
    public static void Error(object msg) => Zen.Logging<Plugin>.Error(msg);
}
