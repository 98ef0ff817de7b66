/*
 * Static logging hub that sends each message to the console and debug output, timestamped in UTC
 * and filtered by Level, and to any registered callbacks.
 */
using System;
using System.Collections.Generic;

namespace SelreNix.Core
{
    public class Log
    {
        public static bool ConsoleLogging = true;
        public static bool DebugLogging = true;
        public static LogLevel Level = LogLevel.Info;
        public static bool UseCustomLoggers = true;

        static List<Action<string>> _loggers = new List<Action<string>>();

        public static void AddLogger(Action<string> logger)
        {
            _loggers.Add(logger);
        }

        public static void LogInfo(string msg)
        {
            // This overload always logs at LogLevel.Debug, so it is filtered against Level like
            // any Debug message.
            LogInfo(msg, LogLevel.Debug);
        }

        public static void LogInfo(string msg, LogLevel logLevel)
        {
            if (ConsoleLogging && logLevel >= Level)
                Console.WriteLine(DateTime.Now.ToUniversalTime().ToString("s") + " : " + msg);

            if (DebugLogging && logLevel >= Level)
                System.Diagnostics.Debug.WriteLine(DateTime.Now.ToUniversalTime().ToString("s") + " : " + msg);

            // Custom loggers receive the raw message without a timestamp, whatever its level.
            if (UseCustomLoggers)
                foreach (var l in _loggers)
                    l(msg);
        }
    }
}
