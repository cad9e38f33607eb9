/*
 * Sends warnings and errors to the plugin's logger, or to a log source it makes itself if none was
 * set.
 */
using BepInEx.Logging;

namespace JJBAMod.Modules
{
    public static class Log
    {
        internal static ManualLogSource source;

        private static ManualLogSource Source => source ?? (source = Logger.CreateLogSource("JJBACore"));

        public static void Warning(object message) => Source.LogWarning(message);
        public static void Error(object message) => Source.LogError(message);
    }
}
