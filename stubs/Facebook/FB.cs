// Stand-in for the Facebook SDK's app events: each event logged prints one line.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Facebook.Unity
{
    public static class FB
    {
        public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null) =>
            Console.WriteLine("Facebook: " + logEvent + (valueToSum.HasValue ? " " + valueToSum : "")
                + (parameters != null ? " " + string.Join(", ", parameters.Select(p => p.Key + "=" + p.Value)) : ""));
    }
}
