// Stand-in for Unity's engine (Debug); not the real thing.
using System;

namespace UnityEngine
{
    /// <summary>Writes the log to the console: messages to standard output, warnings and errors to standard error.</summary>
    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(Format(message));
        }

        public static void LogWarning(object message)
        {
            Console.Error.WriteLine("Warning: " + Format(message));
        }

        public static void LogError(object message)
        {
            Console.Error.WriteLine("Error: " + Format(message));
        }

        public static void LogException(Exception exception)
        {
            Console.Error.WriteLine("Exception: " + exception);
        }

        private static string Format(object message)
        {
            return message == null ? "Null" : message.ToString();
        }
    }
}
