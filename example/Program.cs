/*
 * Runs one example chosen by the first argument, passes it the remaining arguments and returns its
 * result as the exit code.
 */
using System;
using System.Linq;

namespace Example
{
    /// <summary>
    /// One short subcommand per part; each does only the caller's and the host's part.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Skip(1) on an empty array gives an empty array, so an example never receives a null
            // argument list.
            var rest = args.Skip(1).ToArray();
            // FirstOrDefault gives null when no arguments are given, which falls to the usage
            // message.
            switch (args.FirstOrDefault())
            {
                case "common":
                    return CommonExample.Run(rest);
                case "audio":
                    return AudioExample.Run(rest);
                case "resources":
                    return ResourcesExample.Run(rest);
                case "game":
                    return GameExample.Run(rest);
                case "navigation":
                    return NavigationExample.Run(rest);
                default:
                    Console.Error.WriteLine("usage: Example.exe common [name=value ...] | audio [--stop-after SECONDS] name:length:loops:interval ... | resources [--port PORT] | game [--save DIR] [--key KEY] [--server-port PORT] [--character ID] op ... | navigation [--debug-start]");
                    // Exit code 2 marks a usage error, as ResourcesExample's own argument check
                    // does.
                    return 2;
            }
        }
    }
}
