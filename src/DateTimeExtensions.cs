using System;

/// <summary>
/// Unix times kept as strings of whole seconds.
/// </summary>
public static class DateTimeExtensions
{
    public static string GetCurrentUnixTime()
    {
        return DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString();
    }

    /// <summary>
    /// Seconds from start to now.
    /// </summary>
    public static double DifferenceBetweenTwoUnixTime(string now, string start)
    {
        return double.Parse(now) - double.Parse(start);
    }
}
