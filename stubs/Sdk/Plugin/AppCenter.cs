// Stand-in for the AppCenter plugin: a reported error or event is printed as one line on stderr.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Velleza.Plugin.AppCenter
{
    /// <summary>
    /// Error reports and events sent with their properties.
    /// </summary>
    public static class Logger
    {
        public static void LogError(Exception exception, Dictionary<string, string> properties)
        {
            var line = exception.GetType().Name + ": " + exception.Message + "; "
                + string.Join(", ", properties.Select(p => p.Key + p.Value));
            Console.Error.WriteLine("appcenter error " + line.Replace("\r", "").Replace("\n", " "));
        }

        public static void LogEvent(string name, Dictionary<string, string> properties)
        {
            Console.Error.WriteLine("appcenter event " + name + " " + Velleza.Json.stringify(properties));
        }
    }
}
