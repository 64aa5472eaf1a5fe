// Stand-in for Stan's Assets Ultimate Mobile and Mobile Native: game services, notifications, billing, sharing and native popups.
using System;
using System.Collections.Generic;
using System.Linq;
using SA.Common.Pattern;
using Services;
using UnityEngine;

namespace SA.Common.Pattern
{
    public abstract class Singleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        static T instance;

        public static T Instance
        {
            get
            {
                if (!instance) instance = FindObjectOfType<T>() ?? new GameObject(typeof(T).Name).AddComponent<T>();
                return instance;
            }
        }
    }
}

/// <summary>Sign-in connects at once; scores and achievement progress are kept and printed.</summary>
public class UM_GameServiceManager : Singleton<UM_GameServiceManager>
{
    public static Action OnPlayerConnected;
    public static Action OnPlayerDisconnected;
    readonly Dictionary<string, long> scores = new Dictionary<string, long>();
    readonly Dictionary<string, float> progress = new Dictionary<string, float>();

    public bool IsConnected { get; private set; }

    public void Connect()
    {
        IsConnected = true;
        Console.WriteLine("Game services: signed in");
        OnPlayerConnected?.Invoke();
    }

    public void SubmitScore(string leaderboardId, long score, long context)
    {
        if (!scores.TryGetValue(leaderboardId, out long best) || score > best) scores[leaderboardId] = score;
        Console.WriteLine("Game services: score " + score + " submitted to " + leaderboardId);
    }

    /// <summary>
    /// No native leaderboards screen opens here, unlike the real call; the best score kept for each
    /// leaderboard is printed instead.
    /// </summary>
    public void ShowLeaderBoardsUI() =>
        Console.WriteLine("Game services: leaderboards " + (scores.Count == 0 ? "(no scores)" : string.Join(", ", scores.Select(s => s.Key + " " + s.Value))));

    /// <summary>Each report is the progress so far: the highest is kept, and 100 unlocks.</summary>
    public void IncrementAchievement(string id, float percentages)
    {
        progress.TryGetValue(id, out float before);
        if (before >= 100f) return;
        float now = Math.Min(100f, Math.Max(before, percentages));
        progress[id] = now;
        Console.WriteLine(now >= 100f ? "Game services: achievement " + id + " unlocked" : "Game services: achievement " + id + " at " + now.ToString("0.#") + "%");
    }

    public void UnlockAchievement(string id)
    {
        if (progress.TryGetValue(id, out float before) && before >= 100f) return;
        progress[id] = 100f;
        Console.WriteLine("Game services: achievement " + id + " unlocked");
    }
}

/// <summary>Local notifications are kept in a list and printed.</summary>
public class UM_NotificationController : Singleton<UM_NotificationController>
{
    public readonly List<(string title, string message, int seconds)> Scheduled = new List<(string, string, int)>();

    public int ScheduleLocalNotification(string title, string message, int seconds)
    {
        Scheduled.Add((title, message, seconds));
        Console.WriteLine("Notifications: \"" + title + ": " + message + "\" in " + seconds + " s");
        return Scheduled.Count;
    }

    public void CancelAllLocalNotifications()
    {
        Scheduled.Clear();
        Console.WriteLine("Notifications: all cancelled");
    }
}

public static class UM_ShareUtility
{
    /// <summary>
    /// No mail composer opens here, unlike the real call; the mail is only printed.
    /// </summary>
    public static void SendMail(string subject, string body, string recipients) =>
        Console.WriteLine("Share: mail to " + recipients + ", \"" + subject + "\": " + body);
}

/// <summary>A native popup: it stays open on the screen until one of its actions is chosen.</summary>
public class MNPopup
{
    public static MNPopup Open { get; private set; }
    public readonly string title, message;
    public readonly List<(string label, Action action)> actions = new List<(string, Action)>();

    public MNPopup(string title, string message)
    {
        this.title = title;
        this.message = message;
    }

    public void AddAction(string label, Action action) => actions.Add((label, action));

    /// <summary>
    /// Nothing native appears: the popup is only printed and kept in Open until Choose runs one of
    /// its actions, and a later Show replaces it there.
    /// </summary>
    public void Show()
    {
        Open = this;
        Console.WriteLine("Popup: " + title + " " + string.Join(" ", actions.Select(a => "[" + a.label + "]")));
    }

    /// <summary>The player picks an action; false if the open popup has none of that label.</summary>
    public static bool Choose(string label)
    {
        var chosen = Open?.actions.FirstOrDefault(a => a.label == label);
        if (chosen?.label == null) return false;
        Open = null;
        chosen.Value.action?.Invoke();
        return true;
    }
}

public class UM_BaseResult
{
    public bool IsSucceeded;
}

public class UM_BillingConnectionResult
{
    public bool isSuccess;
}

public class UM_PurchaseResult
{
    public bool isSuccess;
}

public class UM_InAppProduct
{
    public float ActualPriceValue;
    public string CurrencyCode = "USD";
}

/// <summary>Billing answers unpaid: it connects, every purchase fails, nothing is owned, a restore finds nothing.</summary>
public class UM_InAppPurchaseClient
{
    public event Action<UM_BillingConnectionResult> OnServiceConnected;
    public event Action<UM_PurchaseResult> OnPurchaseFinished;
    public event Action<UM_BaseResult> OnRestoreFinished;

    public bool IsConnected { get; private set; }

    public void Connect() => Later.Run(0.2f, () =>
    {
        IsConnected = true;
        Console.WriteLine("Billing: connected");
        OnServiceConnected?.Invoke(new UM_BillingConnectionResult { isSuccess = true });
    });

    public void Purchase(string productId) => Later.Run(0.2f, () =>
    {
        Console.WriteLine("Billing: purchase of " + productId + " failed");
        OnPurchaseFinished?.Invoke(new UM_PurchaseResult { isSuccess = false });
    });

    public void RestorePurchases() => Later.Run(0.2f, () =>
    {
        Console.WriteLine("Billing: restore found nothing");
        OnRestoreFinished?.Invoke(new UM_BaseResult { IsSucceeded = true });
    });

    public bool IsProductPurchased(string productId) => false;
}

public static class UM_InAppPurchaseManager
{
    public static readonly UM_InAppPurchaseClient Client = new UM_InAppPurchaseClient();

    /// <summary>
    /// Any id gives a fresh product priced 0 in USD, unlike the real manager, which looks the id up
    /// among the products set up for billing.
    /// </summary>
    public static UM_InAppProduct GetProductById(string id) => new UM_InAppProduct();
}
