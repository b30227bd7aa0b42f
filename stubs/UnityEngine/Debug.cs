// Stand-in for UnityEngine.Debug (Unity engine): every log line goes to standard error, so the program's standard
// output stays the screen. Debug.logger.logEnabled turns logging off.
using System;

namespace UnityEngine {
    public static class Debug {
        public sealed class Logger {
            public bool logEnabled { get; set; } = true;
        }

        public static Logger logger { get; } = new Logger();

        static void Write(string level, object message) {
            if (logger.logEnabled) Console.Error.WriteLine(level + (message ?? "Null"));
        }

        public static void Log(object message) => Write("", message);

        public static void LogFormat(string format, params object[] args) => Write("", string.Format(format, args));

        public static void LogWarning(object message) => Write("Warning: ", message);

        public static void LogError(object message) => Write("Error: ", message);

        internal static void LogException(Exception exception) => Write("Exception: ", exception);
    }
}
