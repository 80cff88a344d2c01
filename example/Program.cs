/*
 * Runs the library from the command line. "diff" or "patch" with three paths goes through
 * IDiffUtility, printing progress. "configure-registry" builds a Session from NAME=VALUE
 * arguments, runs RegistryConfigurator.ConfigureRegistry on it, and prints the result and any
 * CR_EXCEPTION text. Anything else prints usage and returns 2.
 */
using System;
using System.Diagnostics;

using Microsoft.Deployment.WindowsInstaller;
using PeldaDex.Common;

namespace PeldaDex.Example
{
    /// <summary>
    /// Uses the library as a caller would: diff and patch files, and run the installer's registry
    /// custom action the way Windows Installer would.
    /// </summary>
    public class Program
    {
        public static int Main(string[] args)
        {
            // Log writes through Trace, so this listener sends its lines to the console.
            Trace.Listeners.Add(new ConsoleTraceListener());
            Log.Level = LogLevel.Info;

            string command = args.Length > 0 ? args[0] : null;
            // Four arguments means the command plus three paths; any other count falls through to
            // usage.
            if ((command == "diff" || command == "patch") && args.Length == 4)
            {
                IDiffUtility diff = new PatchUtilities();
                if (command == "diff")
                    diff.Diff(args[1], args[2], args[3], PrintProgress(), null);
                else
                    diff.Patch(args[1], args[2], args[3], PrintProgress(), null);
                return 0;
            }
            if (command == "configure-registry")
            {
                // Windows Installer's part: a session holding the given properties.
                Session session = new Session();
                for (int i = 1; i < args.Length; i++)
                {
                    int equals = args[i].IndexOf('=');
                    // The name stops at the first '=', so "A=b=c" sets A to "b=c".
                    session[args[i].Substring(0, equals)] = args[i].Substring(equals + 1);
                }
                Console.WriteLine(RegistryConfigurator.ConfigureRegistry(session));
                // Session reads an unset property as the empty string, so this needs no null
                // check.
                if (session["CR_EXCEPTION"].Length > 0)
                    Console.WriteLine(session["CR_EXCEPTION"]);
                return 0;
            }

            Console.Error.WriteLine("usage: diff OLD NEW PATCH | patch OLD OUT PATCH | configure-registry NAME=VALUE ...");
            return 2;
        }

        /// <summary>
        /// Prints each whole percent once.
        /// </summary>
        private static Progress.ProgressCallback PrintProgress()
        {
            // Each callback keeps its own count, starting at -1 so that 0% prints on the first
            // call.
            int printed = -1;
            return progress =>
            {
                // The cast truncates: 0.999 gives 99.
                int percent = (int)(progress * 100);
                if (percent != printed)
                {
                    printed = percent;
                    Console.WriteLine("{0}%", percent);
                }
            };
        }
    }
}
