/*
 * Holds one player's saved progress, settings, ad counters and owned cosmetics as a serializable
 * object, and schedules reminder notifications from that data. The private fields marked
 * JsonProperty are still written by the JSON serializer. ScheduleLocalNotifications first cancels
 * pending notifications, then sends either general or personalized messages, one for each entry of
 * the frequency table. GetAdjustedSeconds then moves each delay into a time window that depends on
 * the day of the week. RandomName loads a name list from a text resource the first time it is
 * needed and keeps it in a static list shared by every instance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using Newtonsoft.Json;
using SA.Common.Pattern;

[Serializable]
public class PlayerData
{
	private static readonly string[] generalNotifs = {"Slash the darkness!",
			"Slash apart foes in your path!",
			"Rescue Earth 🌎 from the shadow that has consumed all the world’s light!",
            "Defeat the shadow’s minions!",
            "Restore the beautiful cyberpunk landscape of San Pacifica!🌟"
            };

	private static readonly string[] dataNotifs = {"You can do even better than {0}!🏆",
			"You simply cannot stop at District {0}!",
			"You cannot stay in District {0} forever!",
            "{0} just beat your high score!😮"
            };
	/// <summary>
	/// Delays in days, one notification per entry, so each scheduling call queues seven; 0.166 days
	/// is 0.166 * 86400 = 14342 seconds, about four hours.
	/// </summary>
	private static readonly float[] dataNotifFrequencies = { 0.166f, 1f, 3f, 5f, 10, 18, 31 };
    /// <summary>
    /// Static cache that RandomName fills only while it is empty, so the resource is read once per
    /// run.
    /// </summary>
    private static List<string> randName = new List<string>();

    public int HighScore;

	[JsonProperty]
	private float totalFragments = 500.00f;

	public bool IsVibrationOn = true;

	[JsonProperty]
	private bool isPremiumUser = false;

	public long DateTimeQuitApplication;

	public List<KeyValuePair<string, bool>> PurchasableItems = new List<KeyValuePair<string, bool>>();

	public CustomizationData Skins = new();
    public CustomizationData Trails = new();
    public CustomizationData Weapons = new();

	public Dictionary<LaserSharpAudioController.EAudioLayer, bool> AudioLayerToggle = new Dictionary<LaserSharpAudioController.EAudioLayer, bool>
	{
		{
			LaserSharpAudioController.EAudioLayer.Music,
			true
		},
		{
			LaserSharpAudioController.EAudioLayer.Sound,
			true
		}
	};

	public RateUsTrigger RateUsFlow = new RateUsTrigger();

	public bool isFirstConnection = true;

	public bool isTutorialCompleted;

	public bool isNotificationsScheduled;

	public int runNumber;

	public bool isFirstAddEver = true;

	public DateTime lastAddRevive = DateTime.MinValue;

	public DateTime lastAddX2 = DateTime.MinValue;

	public DateTime lastSession = DateTime.MinValue;

	public DateTime firstConnexion = DateTime.MinValue;

	public DateTime sessionStartTime = DateTime.MinValue;

	public bool hasNoMoreAds;

	public int ReviveCount;

	public int X2Count;

	public int rewardAdCount;

	public int InterstitialCount;

	public int bestDistance;

	public int totalDistance;

	public int totalOrbsEarned;

	public int totalItemsCount;

	public int totalTime;

    public int totalEnemiesKill;

    public int JumpCounter;

    public int HighestDistrict = 1;

	public bool isFirstRevive = true;

	private string RandomName
	{
		get
		{
			if (!randName.Any())
			{
				// Each newline-separated line of the resource becomes one candidate name.
				randName = new List<string>((Resources.Load("RandomNames") as TextAsset).text.Split(new char[] { '\n' }));
			}
			return randName.PickRandom();
		}
	}

	public float TotalFragments
	{
		get
		{
			return totalFragments;
		}
		set
		{
			// Only decreases are logged as spending, rounded to whole units: going from 500 to
			// 320.4 logs 180. Increases are stored without logging.
			if (totalFragments > value)
			{
                Firebase.Analytics.FirebaseAnalytics.LogEvent("Spend_currency", "orbs", Mathf.RoundToInt(totalFragments - value));
            }
			totalFragments = value;
		}
	}

	public bool IsPremiumUser
	{
		get
		{
			// Reads always return true and set the backing field to true; the setter ignores the
			// value passed in.
			isPremiumUser = true;
			return true;
		}
		set
		{
			isPremiumUser = true;
		}
	}

	public void ScheduleLocalNotifications()
	{
        //Needed step to avoid multiple scheduled notifications
        UM_NotificationController.Instance.CancelAllLocalNotifications();
		//General or data notification
		if(UnityEngine.Random.Range(0,2) == 0)
		{
			// General notifications
			for (int i = 0; i < dataNotifFrequencies.Length; i++)
			{
				// The message is drawn again for each delay, so the same text can repeat. A 3-day
				// entry gives 259200 seconds before adjustment.
				UM_NotificationController.Instance.ScheduleLocalNotification("Slashrun", LocalizedText.GetLocalizedText(generalNotifs.PickRandom()), GetAdjustedSeconds(24*60*60*1*dataNotifFrequencies[i]));
			}
		}
		else
		{
			// Personalized data notifications
			for (int i = 0; i < dataNotifFrequencies.Length; i++)
			{
                // 0 to 3 inclusive, which covers all four templates.
                int randomFormat = UnityEngine.Random.Range(0, dataNotifs.Length);
				float time = 24*60*60*1*dataNotifFrequencies[i];

                // Index 0 takes the high score with an "m" suffix, index 3 a random name, and
                // indices 1 and 2 take HighestDistrict.
                if (randomFormat == 0)
                {
                    UM_NotificationController.Instance.ScheduleLocalNotification("Slashrun", 
                        string.Format(LocalizedText.GetLocalizedText(dataNotifs[randomFormat]), $"{HighScore}m"), 
                        GetAdjustedSeconds(time));
                }
                else if (randomFormat == 3)
                {
                    UM_NotificationController.Instance.ScheduleLocalNotification("Slashrun",
                        string.Format(LocalizedText.GetLocalizedText(dataNotifs[randomFormat]), RandomName), 
                        GetAdjustedSeconds(time));
                }
                else
                {
                    UM_NotificationController.Instance.ScheduleLocalNotification("Slashrun",
                        string.Format(LocalizedText.GetLocalizedText(dataNotifs[randomFormat]), HighestDistrict), 
                        GetAdjustedSeconds(time));
                }                
            }
		}
	}

    /// <summary>
    /// Turns a delay in seconds into a new delay that lands on a random minute inside the nearest
    /// allowed window on the target day. Weekday windows are 7:30–9:30, 12:00–14:00 and
    /// 18:00–22:00, and weekends use 10:00–22:00. Each list holds begin/end pairs in order.
    /// </summary>
    private int GetAdjustedSeconds(float seconds)
    {
        const int weekendStartHour = 10;
        const int dayEndHour = 22;
        const int prioHour1 = 12;
        const int prioHour1End = 14;
        const int prioHour2 = 18;
        const int prioHourWeekdayStart = 7;
        const int prioHourWeekdayEnd = 9;

        // The target is computed from the device's local clock, so the windows follow local time.
        DateTime time = DateTime.Now.AddSeconds(seconds);

        DateTime weekendStart = new DateTime(time.Year, time.Month, time.Day, weekendStartHour, 0, 0, 0);
        DateTime dayEnd = new DateTime(time.Year, time.Month, time.Day, dayEndHour, 0, 0, 0);

        DateTime weekdayPrioStart = new DateTime(time.Year, time.Month, time.Day, prioHourWeekdayStart, 30, 0, 0);
        DateTime weekdayPrioStartEnd = new DateTime(time.Year, time.Month, time.Day, prioHourWeekdayEnd, 30, 0, 0);

        DateTime weekdayPrio1 = new DateTime(time.Year, time.Month, time.Day, prioHour1, 0, 0, 0);
        DateTime weekdayPrio1End = new DateTime(time.Year, time.Month, time.Day, prioHour1End, 0, 0, 0);
        DateTime weekdayPrio2 = new DateTime(time.Year, time.Month, time.Day, prioHour2, 0, 0, 0);

        List<DateTime> list;

        if (time.DayOfWeek == DayOfWeek.Saturday || time.DayOfWeek == DayOfWeek.Sunday)
        {
            list = new List<DateTime>()
            {
                weekendStart,
                dayEnd,
            };
        }
        else
        {
            list = new List<DateTime>()
            {
                weekdayPrioStart,
                weekdayPrioStartEnd,
                weekdayPrio1,
                weekdayPrio1End,
                weekdayPrio2,
                dayEnd,
            };
        }

        // Picks the boundary closest to the target. For a Tuesday target of 17:00, 18:00 is one
        // hour away and 14:00 is three, so 18:00 at index 4 wins.
        DateTime closestTime = list.OrderBy(x => Math.Abs((time.Ticks - x.Ticks))).FirstOrDefault();
        int index = list.FindIndex(x => x.Equals(closestTime));

        DateTime begin;
        DateTime end;

        // Even indices are window starts and odd ones are ends. Index 4 gives the pair
        // 18:00–22:00, and index 3 (14:00) would give 12:00–14:00.
        if (index % 2 == 0)
        {
            begin = list[index];
            end = list[index + 1];
        }
        else
        {
            begin = list[index - 1];
            end = list[index];
        }


        System.Random random = new System.Random();
        // Picks a random whole minute in the window, with the end excluded. A 12:00–14:00 window
        // gives 0..119 minutes after 12:00. A window that has already begun starts from now.
        if (begin < DateTime.Now)
            begin = DateTime.Now;
        time = begin + new TimeSpan(0, random.Next(0, (int)((end - begin).TotalMinutes)), 0);

        // Converts to seconds from now, rounded to the nearest second.
        return Convert.ToInt32((time - DateTime.Now).TotalSeconds);
    }
}
