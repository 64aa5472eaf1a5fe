// Stand-in for Firebase Analytics: each event logged prints one line with its parameters.
using System;
using System.Linq;

namespace Firebase.Analytics
{
    public class Parameter
    {
        readonly string text;

        public Parameter(string parameterName, string parameterValue) => text = parameterName + "=" + parameterValue;
        public Parameter(string parameterName, long parameterValue) => text = parameterName + "=" + parameterValue;
        public Parameter(string parameterName, double parameterValue) => text = parameterName + "=" + parameterValue;

        public override string ToString() => text;
    }

    public static class FirebaseAnalytics
    {
        public static void LogEvent(string name) => LogEvent(name, new Parameter[0]);
        public static void LogEvent(string name, string parameterName, string parameterValue) => LogEvent(name, new Parameter(parameterName, parameterValue));
        public static void LogEvent(string name, string parameterName, long parameterValue) => LogEvent(name, new Parameter(parameterName, parameterValue));

        /// <summary>
        /// Only prints the event here; real Firebase Analytics queues it for upload.
        /// </summary>
        public static void LogEvent(string name, params Parameter[] parameters) =>
            Console.WriteLine("Firebase: " + name + (parameters.Length > 0 ? " " + string.Join(", ", parameters.Select(p => p.ToString())) : ""));
    }
}
