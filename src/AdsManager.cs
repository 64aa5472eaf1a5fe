/*
 * Runs rewarded video and interstitial ads through the MoPub SDK. Start picks the ad unit arrays
 * for the platform and screen size, then starts the SDK. The SDK's init callback loads the unit
 * plugins and begins the consent check. For each ad type, a ready flag and a requesting flag gate
 * the request methods, and SDK callbacks set and clear them. Each show logs analytics through
 * Firebase, AppsFlyer and AnalyticsManager and updates counters in PlayerDataManager.playerData.
 * Results reach the game through inspector-assigned UnityEvents, chosen by the reward type that
 * ShowRewardRevive or ShowRewardX2 sets.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System;
using MoPubInternal.ThirdParty.MiniJSON;
using Firebase.Analytics;
using UnityEngine.Events;

public class AdsManager : GenericSingleton<AdsManager> {
	//ADS_ID
	#region ADS_ID
	[Header("/// /// IOS")]
	[Header("Ads ID iPhone")]
	[SerializeField] private string[] _iPhoneBannerAdUnits = { string.Empty };
	[SerializeField] private string[] _iPhoneInterstitialAdUnits = { string.Empty };
	[SerializeField] private string[] _iPhoneRewardedVideoAdUnits = { string.Empty };

	[Header("Ads ID iPad"),]
	[SerializeField] private string[] _iPadBannerAdUnits = { string.Empty };
	[SerializeField] private string[] _iPadInterstitialAdUnits = { string.Empty };
	[SerializeField] private string[] _iPadRewardedVideoAdUnits = { string.Empty };


	[Header("/// /// Android")]
	[Header("Ads ID APhone")]
	[SerializeField] private string[] _aPhoneBannerAdUnits = { string.Empty };
	[SerializeField] private string[] _aPhoneInterstitialAdUnits = { string.Empty };
	[SerializeField] private string[] _aPhoneRewardedVideoAdUnits = { string.Empty };

	[Header("Ads ID ATablet"),]
	[SerializeField] private string[] _aTabletBannerAdUnits = { string.Empty };
	[SerializeField] private string[] _aTabletInterstitialAdUnits = { string.Empty };
	[SerializeField] private string[] _aTabletRewardedVideoAdUnits = { string.Empty };


	/// <summary>
	/// These working arrays point at one of the serialized sets chosen by
	/// SetAdUnitsFromPlatformAndDevice. Index 0 of the rewarded array is the unit given at SDK
	/// init. Index 1 of the interstitial and rewarded arrays is the unit used by every request,
	/// show and reward lookup, so those arrays need at least two entries.
	/// </summary>
	private string[] _BannerAdUnits = { string.Empty };
	private string[] _InterstitialAdUnits = { string.Empty };
	private string[] _RewardedVideoAdUnits = { string.Empty };

	#endregion
	private Coroutine initializer;

	bool isFirstImpression = true;
	/// <summary>
	/// Both ad types share this value: each request stamps it, and each load callback measures
	/// latency from it. A load therefore reports the time since the most recent request of either
	/// type.
	/// </summary>
	DateTime _requestTime;
	int _loadTime;

	
	/// <summary>
	/// Requesting is true from a request until its loaded or failed callback. Ready is true from a
	/// load until a show, an expiry or, for interstitials, a dismissal. The Request methods do
	/// nothing while either flag is set.
	/// </summary>
	public bool adInterstitialIsReady;
	public bool adRewardIsReady;
	public bool adInterstitialIsRequesting;
	public bool adRewardIsRequesting;
	int consentRewardIndex = 0;
	public string currentRewardId;
	public string currentInterstitialId;
	/// <summary>
	/// These count failures for retries. The check is loadedFailed++ &lt; 4, so counts 0 to 3 allow
	/// a retry and the fifth failure in a row gets none. A successful load resets them to 0.
	/// </summary>
	int loadedFailedReward = 0;
	int loadedFailedInterstitial = 0;
	/// <summary>
	/// The ad units must be chosen before SDK init, because the init configuration reads
	/// _RewardedVideoAdUnits[0]. The ready flags start cleared, so nothing is shown before a load
	/// callback.
	/// </summary>
	void Start(){
		adInterstitialIsReady = false;
		adRewardIsReady = false;
		SetAdUnitsFromPlatformAndDevice();
		MoPubAndroid.InitializeSdk(new MoPubBase.SdkConfiguration
		{
			AdUnitId = _RewardedVideoAdUnits[0],
			NetworksToInit = new[]
			{
				MoPubBase.RewardedNetwork.Facebook, MoPubBase.RewardedNetwork.IronSource,
				MoPubBase.RewardedNetwork.Unity, MoPubBase.RewardedNetwork.AppLovin,
			},
		});
	}
	#region Unity PreMethod
	/// <summary>
	/// Subscribes to the static MoPubManager events. OnDisable removes the same handlers, so both
	/// lists must stay in step or a disabled manager keeps receiving callbacks.
	/// </summary>
	void OnEnable()
	{
		MoPubManager.OnSdkInitializedEvent += OnSdkInitalizedEvent;

		// Consent
		MoPubManager.OnConsentDialogLoadedEvent += OnConsentDialogLoadedEvent;
		MoPubManager.OnConsentDialogShownEvent += OnConsentDialogShownEvent;
		MoPubManager.OnConsentDialogFailedEvent += OnConsentDialogFailedEvent;
		MoPubManager.OnConsentStatusChangedEvent += OnConsentStatusChangedEvent;

		// Rewarded Videos
		MoPubManager.OnRewardedVideoLoadedEvent += OnRewardedVideoLoadedEvent;
		MoPubManager.OnRewardedVideoFailedEvent += OnRewardedVideoFailedEvent;
		MoPubManager.OnRewardedVideoExpiredEvent += OnRewardedVideoExpiredEvent;
		MoPubManager.OnRewardedVideoShownEvent += OnRewardedVideoShownEvent;
		MoPubManager.OnRewardedVideoClickedEvent += OnRewardedVideoClickedEvent;
		MoPubManager.OnRewardedVideoFailedToPlayEvent += OnRewardedVideoFailedToPlayEvent;
		MoPubManager.OnRewardedVideoReceivedRewardEvent += OnRewardedVideoReceivedRewardEvent;
		MoPubManager.OnRewardedVideoClosedEvent += OnRewardedVideoClosedEvent;
		MoPubManager.OnRewardedVideoLeavingApplicationEvent += OnRewardedVideoLeavingApplicationEvent;

		// Interstitials
		MoPubManager.OnInterstitialClickedEvent += OnInterstitialClickedEvent;
		MoPubManager.OnInterstitialDismissedEvent += OnInterstitialDismissedEvent;
		MoPubManager.OnInterstitialExpiredEvent += OnInterstitialExpiredEvent;
		MoPubManager.OnInterstitialFailedEvent += OnInterstitialFailedEvent;
		MoPubManager.OnInterstitialLoadedEvent += OnInterstitialLoadedEvent;
		MoPubManager.OnInterstitialShownEvent += OnInterstitialShownEvent;

	}
	void OnDisable()
	{
		MoPubManager.OnSdkInitializedEvent -= OnSdkInitalizedEvent;
		// Consent
		MoPubManager.OnConsentDialogLoadedEvent -= OnConsentDialogLoadedEvent;
		MoPubManager.OnConsentDialogShownEvent -= OnConsentDialogShownEvent;
		MoPubManager.OnConsentDialogFailedEvent -= OnConsentDialogFailedEvent;
		MoPubManager.OnConsentStatusChangedEvent -= OnConsentStatusChangedEvent;

		// Rewarded Videos
		MoPubManager.OnRewardedVideoLoadedEvent -= OnRewardedVideoLoadedEvent;
		MoPubManager.OnRewardedVideoFailedEvent -= OnRewardedVideoFailedEvent;
		MoPubManager.OnRewardedVideoExpiredEvent -= OnRewardedVideoExpiredEvent;
		MoPubManager.OnRewardedVideoShownEvent -= OnRewardedVideoShownEvent;
		MoPubManager.OnRewardedVideoClickedEvent -= OnRewardedVideoClickedEvent;
		MoPubManager.OnRewardedVideoFailedToPlayEvent -= OnRewardedVideoFailedToPlayEvent;
		MoPubManager.OnRewardedVideoReceivedRewardEvent -= OnRewardedVideoReceivedRewardEvent;
		MoPubManager.OnRewardedVideoClosedEvent -= OnRewardedVideoClosedEvent;
		MoPubManager.OnRewardedVideoLeavingApplicationEvent -= OnRewardedVideoLeavingApplicationEvent;

		// Interstitials
		MoPubManager.OnInterstitialClickedEvent -= OnInterstitialClickedEvent;
		MoPubManager.OnInterstitialDismissedEvent -= OnInterstitialDismissedEvent;
		MoPubManager.OnInterstitialExpiredEvent -= OnInterstitialExpiredEvent;
		MoPubManager.OnInterstitialFailedEvent -= OnInterstitialFailedEvent;
		MoPubManager.OnInterstitialLoadedEvent -= OnInterstitialLoadedEvent;
		MoPubManager.OnInterstitialShownEvent -= OnInterstitialShownEvent;

	}



	#endregion

	/// <summary>
	/// Reached from the SDK init callback. Loading the dialog only starts the chain:
	/// OnConsentDialogLoadedEvent then shows it, and the status-change callback logs the result.
	/// </summary>
	public void CheckGDPRConsent()
	{
		
		if (MoPubAndroid.ShouldShowConsentDialog)
		{
			MoPubAndroid.LoadConsentDialog();
		}
	}
	/// <summary>
	/// Queries the SDK twice for unit index 1. It logs an error when the list is empty and returns
	/// true when the list holds any reward.
	/// </summary>
	public bool HasRewardAvailable()
	{
		if (MoPubAndroid.GetAvailableRewards(_RewardedVideoAdUnits[1]).Count <= 0)
		{
			Debug.LogError("no reward available");
		}
		return MoPubAndroid.GetAvailableRewards(_RewardedVideoAdUnits[1]).Count > 0;
	}

	public void RequestReward()
	{
		// Starts a rewarded load only when none is loaded or pending. The loaded or failed
		// callback later clears adRewardIsRequesting, and only the loaded one sets
		// adRewardIsReady.
		if (!adRewardIsReady && !adRewardIsRequesting) {
			FirebaseAnalytics.LogEvent("Ad_requested", new Parameter("Ad_type", "RewardVideo"),
															new Parameter("Ad_unit", _RewardedVideoAdUnits[1]));
			currentRewardId = _RewardedVideoAdUnits[1];
			MoPubAndroid.RequestRewardedVideo(currentRewardId);
			_requestTime = DateTime.Now;
			adRewardIsRequesting = true;
		}
	}
	public void RequestInterstitial()
	{
		// Premium users start no load here. Unless an ad was loaded earlier, ShowInterstitial
		// therefore finds nothing ready and fires its finish event at once.
		if (PlayerDataManager.playerData.IsPremiumUser)
		{
			return;
		}
		if (!adInterstitialIsReady && !adInterstitialIsRequesting) {

			FirebaseAnalytics.LogEvent("Ad_requested", new Parameter("Ad_type", "Interstitial"),
															new Parameter("Ad_unit", _InterstitialAdUnits[1]));
			currentInterstitialId = _InterstitialAdUnits[1];
			MoPubAndroid.RequestInterstitialAd(currentInterstitialId);
			_requestTime = DateTime.Now;
			adInterstitialIsRequesting = true;
		}
	}

	/// <summary>
	/// rewardIndex 0 counts a revive view and any other value counts an X2 view. isRewarded is
	/// cleared first so the close callback can tell whether this view earned its reward.
	/// </summary>
	public void ShowReward(int rewardIndex = 0)
	{
		isRewarded = false;
		GC.Collect();
		// Cleared before showing, so a RequestReward made after this call, such as the
		// failed-to-play retry, is not blocked.
		adRewardIsReady = false;
		if (rewardIndex == 0)
		{
			PlayerDataManager.playerData.ReviveCount++;
		}
		else
		{
			PlayerDataManager.playerData.X2Count++;
		}
		PlayerDataManager.playerData.rewardAdCount++;

		GenericSingleton<AnalyticsManager>.Instance.CheckAnalyticData(AdsType.Reward, false, _currentRewardType);
		GenericSingleton<AnalyticsManager>.Instance.CheckLastAdTime();
		int timeFirstLogin = (int)(DateTime.Now - GenericSingleton<AnalyticsManager>.Instance.loginTime).TotalSeconds;
		// For the first ad ever this is the seconds since login, otherwise the string "False". For
		// example, a login 90 seconds ago gives "90".
		string firstAd = PlayerDataManager.playerData.isFirstAddEver 
														? timeFirstLogin.ToString() 
														: false.ToString();
		string firstImpression = GenericSingleton<AnalyticsManager>.Instance.isFirstImpressionOfSession.ToString();

		//AppsFlyer
		AppsFlyer.trackEvent("ad_watched", "");
		AppsFlyer.trackEvent("rewarded_watched", "");

		//FB analytic
		GenericSingleton<AnalyticsManager>.Instance.LogEventFacebook(PlayerDataManager.playerData.ReviveCount, 
																					"ReviveWatched", "NumberOfAds");
		GenericSingleton<AnalyticsManager>.Instance.LogEventFacebook(PlayerDataManager.playerData.X2Count, 
																					"RewardedWatched", "NumberOfAds");

		//Firebase
		FirebaseAnalytics.LogEvent("Ad_displayed", new Parameter("Ad_type",_currentRewardType.ToString()),
														new Parameter("Ad_unit", _RewardedVideoAdUnits[1]),
														new Parameter("Time_beetween_ads",GenericSingleton<AnalyticsManager>.Instance.timeBeetweenAds),
														new Parameter( "first_ad",firstAd),
														new Parameter("first_ad_impression", firstImpression),
														new Parameter("first_revive_rewarded_ad", GenericSingleton<AnalyticsManager>.Instance.isFirstReviveRewardAd.ToString()),
														new Parameter("first_X2_rewarded_ad", GenericSingleton<AnalyticsManager>.Instance.isFirstX2RewardAd.ToString()));
		// Cleared after logging, so only the first shown ad carries true in these first-ad
		// parameters. Interstitials clear the same flags.
		PlayerDataManager.playerData.isFirstAddEver = false;
		GenericSingleton<AnalyticsManager>.Instance.isFirstImpressionOfSession = false;
		GenericSingleton<AnalyticsManager>.Instance.isFirstReviveRewardAd = false;
		GenericSingleton<AnalyticsManager>.Instance.isFirstX2RewardAd = false;
		// Shows the unit stored by the last RequestReward. Results arrive through the
		// ReceivedReward and Closed callbacks.
		MoPubAndroid.ShowRewardedVideo(currentRewardId);
	}


	#region MOPUB_AD

	#region REWARD_ADS

	/// <summary>
	/// The reward type must be set before ShowReward, which logs it. The later callbacks read it to
	/// choose which UnityEvent fires.
	/// </summary>
	public void ShowRewardRevive()
	{
		_currentRewardType = RewardType.Revive;
		GenericSingleton<AnalyticsManager>.Instance.TrackScreen("Revive_ad");
		ShowReward();
	}
	public void ShowRewardX2()
	{
		_currentRewardType = RewardType.X2orbe;
		GenericSingleton<AnalyticsManager>.Instance.TrackScreen("X2_ad");
		ShowReward(1);
	}
	/// <summary>
	/// The received-reward callback sets this, and the closed callback reads and resets it. True
	/// means the viewer earned the reward.
	/// </summary>
	private bool isRewarded = false;

	/// <summary>
	/// Fired when a revive ad closes without a reward having been received.
	/// </summary>
	[SerializeField] private UnityEvent eRewardedVideoCloseRewardReviveEvent;

	/// <summary>
	/// Fired when the SDK reports a reward: this one for Revive, the next one for X2orbe.
	/// </summary>
	[SerializeField] private UnityEvent eRewardedVideoReceivedRewardReviveEvent;

	[SerializeField] private UnityEvent eRewardedVideoReceivedRewardOrbEvent;

	#endregion

	#region INTERSTITIAL_ADS

	/// <summary>
	/// Fired when an interstitial is dismissed, when none is ready to show, or when showing throws.
	/// </summary>
	[SerializeField] private UnityEvent eRewardedInterstialFinishEvent;
	/// <summary>
	/// Set by ShowRewardRevive or ShowRewardX2. Every rewarded callback reads it for analytics, and
	/// the reward and close callbacks also use it to pick the event.
	/// </summary>
	private RewardType _currentRewardType;

	/// <summary>
	/// If nothing is loaded yet, the finish event fires at once so the game does not wait for an
	/// ad, and a new load starts unless one is under way.
	/// </summary>
	public void ShowInterstitial()
	{

		if (!adInterstitialIsReady)
		{
			eRewardedInterstialFinishEvent.Invoke();
			RequestInterstitial();
			return;
		}
		// Incremented before the switch, so the first shown interstitial has count 1 and the
		// fourth has 4. The milestone events are logged only when AnalyticsManager is ready.
		PlayerDataManager.playerData.InterstitialCount++;
		switch (PlayerDataManager.playerData.InterstitialCount)
		{
			case 1:
				if (GenericSingleton<AnalyticsManager>.Instance.isReady)
				{
					FirebaseAnalytics.LogEvent("First_interstitial_ad");
					AppsFlyer.trackEvent("First_interstitial_ad", "");
				}
				break;
			case 4:
				if (GenericSingleton<AnalyticsManager>.Instance.isReady)
				{
					FirebaseAnalytics.LogEvent("Fourth_interstitial_ad");
					AppsFlyer.trackEvent("Fourth_interstitial_ad", "");
				}
				break;
		}
		GC.Collect();
		// On an exception, the error is logged and the finish event fires so the caller is not
		// left waiting, then the exception is rethrown. adInterstitialIsReady stays set in that
		// case.
		try
		{
			MoPubAndroid.ShowInterstitialAd(_InterstitialAdUnits[1]);
		}
		catch (Exception e)
		{
			FirebaseAnalytics.LogEvent("Ad_displayed_failed", new Parameter("Ad_type", "Interstitial"),
															new Parameter("Error",e.Message));		
			eRewardedInterstialFinishEvent.Invoke();
			throw;
		}

		// Cleared only after a show that did not throw, so RequestInterstitial can load the next
		// ad.
		adInterstitialIsReady = false;
		if (GenericSingleton<AnalyticsManager>.Instance.isReady)
		{
			GenericSingleton<AnalyticsManager>.Instance.CheckLastAdTime();
			GenericSingleton<AnalyticsManager>.Instance.CheckAnalyticData(AdsType.Interstitial, false, RewardType.None);
			int timeFirstLogin = (int)(DateTime.Now - GenericSingleton<AnalyticsManager>.Instance.loginTime).TotalSeconds;
			string firstAd = PlayerDataManager.playerData.isFirstAddEver ? timeFirstLogin.ToString() : false.ToString();
			string firstImpression = GenericSingleton<AnalyticsManager>.Instance.isFirstImpressionOfSession.ToString();

			//AppsFlyer
			AppsFlyer.trackEvent("ad_watched", "");
			AppsFlyer.trackEvent("interstitial_watched", "");

			//Firebase
			FirebaseAnalytics.LogEvent("Ad_displayed", new Parameter("Ad_type", "Interstitial"),
															  new Parameter("Ad_unit", _InterstitialAdUnits[1]),
																new Parameter("Time_beetween_ads", GenericSingleton<AnalyticsManager>.Instance.timeBeetweenAds),
															   new Parameter("First_ad", firstAd),
															  new Parameter("First_ad_impression", firstImpression),
															  new Parameter("First_revive_rewarded_ad", "False"),
															  new Parameter("First_X2_rewarded_ad", "False"));
			PlayerDataManager.playerData.isFirstAddEver = false;
			GenericSingleton<AnalyticsManager>.Instance.isFirstImpressionOfSession = false;
			GenericSingleton<AnalyticsManager>.Instance.isFirstReviveRewardAd = false;
			GenericSingleton<AnalyticsManager>.Instance.isFirstX2RewardAd = false;
			GenericSingleton<AnalyticsManager>.Instance.TrackScreen("Interstitial");
		}
	}

	#endregion

	#endregion
	#region Funtion

	/// <summary>
	/// Converts pixels to inches by dividing each side by Screen.dpi, then takes the hypotenuse.
	/// For example, 1080 by 1920 pixels at 420 dpi gives 2.57 by 4.57 inches, about 5.24 inches
	/// diagonal. A dpi of 0 makes the float divisions infinite, so such a device counts as a
	/// tablet.
	/// </summary>
	public static float DeviceDiagonalSizeInInches()
	{
		float screenWidth = Screen.width / Screen.dpi;
		float screenHeight = Screen.height / Screen.dpi;
		float diagonalInches = Mathf.Sqrt(Mathf.Pow(screenWidth, 2) + Mathf.Pow(screenHeight, 2));


		return diagonalInches;
	}
	private void SetAdUnitsFromPlatformAndDevice()
	{
		// A diagonal over 6.5 inches counts as a tablet, so the 5.24-inch example above picks the
		// phone arrays.
		var isTablet = DeviceDiagonalSizeInInches() > 6.5f;

		if (Application.platform == RuntimePlatform.IPhonePlayer)
		{
			_BannerAdUnits = isTablet ? _iPadBannerAdUnits : _iPhoneBannerAdUnits;
			_InterstitialAdUnits = isTablet ? _iPadInterstitialAdUnits : _iPhoneInterstitialAdUnits;
			_RewardedVideoAdUnits = isTablet ? _iPadRewardedVideoAdUnits : _iPhoneRewardedVideoAdUnits;
		}
		else if (Application.platform == RuntimePlatform.Android)
		{
			_BannerAdUnits = isTablet ? _aTabletBannerAdUnits : _aPhoneBannerAdUnits;
			_InterstitialAdUnits = isTablet ? _aTabletInterstitialAdUnits : _aPhoneInterstitialAdUnits;
			_RewardedVideoAdUnits = isTablet ? _aTabletRewardedVideoAdUnits : _aPhoneRewardedVideoAdUnits;
		}
		else
		{
			// Any other platform, such as the editor, uses the Android sets.
			_BannerAdUnits = isTablet ? _aTabletBannerAdUnits : _aPhoneBannerAdUnits;
			_InterstitialAdUnits = isTablet ? _aTabletInterstitialAdUnits : _aPhoneInterstitialAdUnits;
			_RewardedVideoAdUnits = isTablet ? _aTabletRewardedVideoAdUnits : _aPhoneRewardedVideoAdUnits;
		}
	}

	#endregion

	#region MOPUB_CALLBACK

	/// <summary>
	/// Runs when the SDK reports init: it loads plugins for every interstitial and rewarded unit,
	/// then begins the consent check.
	/// </summary>
	void OnSdkInitalizedEvent(string adUnitId)
	{
		MoPubAndroid.LoadInterstitialPluginsForAdUnits(_InterstitialAdUnits);
		MoPubAndroid.LoadRewardedVideoPluginsForAdUnits(_RewardedVideoAdUnits);
		
		CheckGDPRConsent();
	}

	void OnConsentStatusChangedEvent(MoPubBase.Consent.Status oldStatus, MoPubBase.Consent.Status newStatus, bool canCollectPersonalInfo)
	{
		if (GenericSingleton<AnalyticsManager>.Instance.isReady)
		{
			FirebaseAnalytics.LogEvent("Gdpr_status_changed", new Parameter("oldStatus", oldStatus.ToString()),
														  new Parameter("newStatus", newStatus.ToString()),
														  new Parameter("canCollectPersonalInfo", canCollectPersonalInfo.ToString()));
		}		
	}

	void OnConsentDialogShownEvent()
	{
		if (GenericSingleton<AnalyticsManager>.Instance.isReady)
		{
			FirebaseAnalytics.LogEvent("Gdpr_displayed");
		}
		
	}
	void OnConsentDialogFailedEvent(string error)
	{		
		if (GenericSingleton<AnalyticsManager>.Instance.isReady)
		{
			FirebaseAnalytics.LogEvent("Gdpr_loaded_failed", "error", error);
		}
	}


	void OnConsentDialogLoadedEvent()
	{
		if (GenericSingleton<AnalyticsManager>.Instance.isReady)
		{
			FirebaseAnalytics.LogEvent("Gdpr_loaded");
		}
	
		// Shows the dialog as soon as it loads. The shown, failed and status-changed callbacks
		// only log to Firebase.
		MoPubAndroid.ShowConsentDialog();
	}
	#region REWARD_CALLBACK

	
	void OnRewardedVideoLoadedEvent(string adUnitId)
	{
		// Latency in whole seconds since _requestTime. The cast truncates, so a load 3.8 seconds
		// after the request logs 3.
		_loadTime = (int)(DateTime.Now - _requestTime).TotalSeconds;

		if (GenericSingleton<AnalyticsManager>.Instance.isReady)
		{
			FirebaseAnalytics.LogEvent("Ad_loaded", new Parameter("Ad_type", "RewardVideo"), 
				new Parameter("Ad_unit", adUnitId),
				new Parameter("Latency_in_sec", _loadTime));
		}
			

		// Selects the first available reward for unit index 1, so a reward is chosen before the ad
		// is shown.
		if (HasRewardAvailable())
		{
			MoPubAndroid.SelectReward(_RewardedVideoAdUnits[1],
				MoPubAndroid.GetAvailableRewards(_RewardedVideoAdUnits[1])[0]);
		}
		// Marks the ad ready and ends the pending request. Resetting the counter gives
		// failed-to-play four fresh retries.
		adRewardIsReady = true;
		adRewardIsRequesting = false;
		loadedFailedReward = 0;
	}

	void OnRewardedVideoFailedEvent(string adUnitId, string error)
	{
		if (GenericSingleton<AnalyticsManager>.Instance.isReady)
		{
			FirebaseAnalytics.LogEvent("Ad_loaded_failed", 	new Parameter("Ad_type", "RewardVideo"),
															new Parameter("Ad_unit", adUnitId),
															new Parameter( "Error",error));
		}
		// Clearing only the requesting flag lets a later RequestReward try again. This callback
		// starts no retry itself.
		adRewardIsRequesting = false;
	}

	void OnRewardedVideoExpiredEvent(string adUnitId)
	{
		if (GenericSingleton<AnalyticsManager>.Instance.isReady)
		{
			FirebaseAnalytics.LogEvent("Ad_expired", new Parameter("Ad_type", "RewardVideo"),
												   	 new Parameter("Ad_unit", adUnitId));
		}
		// An expired ad cannot be shown, so the next RequestReward loads a fresh one.
		adRewardIsReady = false;
	}


	void OnRewardedVideoShownEvent(string adUnitId)
	{
		adRewardIsReady = false;
		FirebaseAnalytics.LogEvent("Ad_shown", new Parameter("Ad_type", _currentRewardType.ToString()),
														new Parameter("Ad_unit", adUnitId));

		
	}

	void OnRewardedVideoClickedEvent(string adUnitId)
	{	
		FirebaseAnalytics.LogEvent("Ad_clicked", new Parameter("Ad_type",_currentRewardType.ToString()),
													   new Parameter("Ad_unit", adUnitId));
	}


	void OnRewardedVideoFailedToPlayEvent(string adUnitId, string error)
	{
		FirebaseAnalytics.LogEvent("Ad_displayed_failed", new Parameter("Ad_type", _currentRewardType.ToString()),
														  new Parameter("Error",error));
		// The post-increment compares the old count, so retries happen for counts 0 to 3.
		// RequestReward still skips if a load is pending or ready.
		if (loadedFailedReward++ < 4)
		{
			RequestReward();
		}
	}

	/// <summary>
	/// Sets isRewarded before the close callback reads it, then fires the event matching
	/// _currentRewardType. Any other type fires neither event.
	/// </summary>
	void OnRewardedVideoReceivedRewardEvent(string adUnitId, string label, float amount)
	{		
		isRewarded = true;
		Debug.Log("/////////!!!!!!!!!!!!!!!!!!!!!!!////// ReceivedReward");
		if(_currentRewardType == RewardType.Revive)
		{
			eRewardedVideoReceivedRewardReviveEvent.Invoke();
		}
		else if(_currentRewardType == RewardType.X2orbe)
		{
			eRewardedVideoReceivedRewardOrbEvent.Invoke();
		}
		if (GenericSingleton<AnalyticsManager>.Instance.isReady)
		{
			FirebaseAnalytics.LogEvent("Ad_reward", new Parameter("Ad_type", _currentRewardType.ToString()),
												   new Parameter("Ad_unit", adUnitId));
		}
	}


	void OnRewardedVideoClosedEvent(string adUnitId)
	{
		Debug.Log("/////////!!!!!!!!!!!!!!!!!!!!!!!////// VideoClosed");

		// A revive ad closed without a reward fires the close event, while X2 ads fire nothing on
		// close. isRewarded is reset at the end for the next view.
		if (!isRewarded && _currentRewardType == RewardType.Revive)
		{
			eRewardedVideoCloseRewardReviveEvent.Invoke();
		}
		
		FirebaseAnalytics.LogEvent("Ad_close", new Parameter("Ad_type", _currentRewardType.ToString()),
													 new Parameter("Completed", isRewarded ? "Yes" : "No"));

		isRewarded = false;
	}

	void OnRewardedVideoLeavingApplicationEvent(string adUnitId)
	{
	}

	#endregion
	
	#region INTERSTITIAL_CALLBACK

	void OnInterstitialClickedEvent(string adUnitId)
	{
		return;
	}

	/// <summary>
	/// Fires the finish event and clears both flags, so a RequestInterstitial after this returns
	/// can start a new load.
	/// </summary>
	void OnInterstitialDismissedEvent(string adUnitId)
	{
		eRewardedInterstialFinishEvent.Invoke();
		adInterstitialIsReady = false;
		adInterstitialIsRequesting = false;
	}

	void OnInterstitialExpiredEvent(string adUnitId)
	{
		if (GenericSingleton<AnalyticsManager>.Instance.isReady)
		{
			FirebaseAnalytics.LogEvent("Ad_expired",new Parameter("Ad_type", "Interstitial"),
														new Parameter("Ad_unit", adUnitId));
		}
		// An expired ad cannot be shown, so the next RequestInterstitial loads a fresh one.
		adInterstitialIsReady = false;
	}

	void OnInterstitialFailedEvent(string adUnitId, string error)
	{
		if (GenericSingleton<AnalyticsManager>.Instance.isReady)
		{
			FirebaseAnalytics.LogEvent("Ad_loaded_failed", new Parameter("Ad_type", "Interstitial"),
														  new Parameter("Ad_unit", adUnitId),
														  new Parameter("Ad_error", error));
		}
		// The requesting flag is cleared before the retry, because RequestInterstitial does
		// nothing while it is set. With the post-increment check, counts 0 to 3 retry and the
		// fifth failure in a row stops.
		adInterstitialIsRequesting = false;
		if (loadedFailedInterstitial++ < 4)
		{
			RequestInterstitial();
		}
	}

	void OnInterstitialLoadedEvent(string adUnitId)
	{
		// Uses the same shared request time and truncation as the rewarded load.
		_loadTime = (int)(DateTime.Now - _requestTime).TotalSeconds;

		if (GenericSingleton<AnalyticsManager>.Instance.isReady)
		{
			FirebaseAnalytics.LogEvent("Ad_loaded", new Parameter("Ad_type", "Interstitial"),
												new Parameter("Ad_unit", adUnitId),
												new Parameter("Latency_in_sec", _loadTime));
		}
		adInterstitialIsRequesting = false;
		adInterstitialIsReady = true;
		loadedFailedInterstitial = 0;
	}


	void OnInterstitialShownEvent(string adUnitId)
	{
		// Showing also resets the retry count, as a successful load does.
		loadedFailedInterstitial = 0;
	}

	#endregion

	#endregion
}
