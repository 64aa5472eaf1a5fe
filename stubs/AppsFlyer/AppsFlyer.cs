// Stand-in for the AppsFlyer attribution SDK: each event tracked prints one line.
using System;
using System.Collections.Generic;
using System.Linq;

public static class AppsFlyer
{
    public static void trackEvent(string eventName, string eventValue) =>
        Console.WriteLine("AppsFlyer: " + eventName + (string.IsNullOrEmpty(eventValue) ? "" : " " + eventValue));

    public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues) =>
        Console.WriteLine("AppsFlyer: " + eventName + " " + string.Join(", ", eventValues.Select(p => p.Key + "=" + p.Value)));
}
