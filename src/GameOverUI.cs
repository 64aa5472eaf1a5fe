/*
 * Drives the game-over panel: score and orb counters, a best-score crown, a shop badge, the
 * rewarded double-orbs offer and a looping one-second timer tick. Opening the panel shows the bank
 * total minus this run's orbs and plays the animator sequence; AddOrbsToBank later flies the run's
 * orbs into the bank counter. Tweens are tracked by string ids ("ResetGame", "WatchToDouble",
 * "WatchToDoubleGlow", "AddOrbs") so the play, back and restart paths can kill them before
 * leaving. RightPanel stays non-interactive until StartTimer runs.
 */
using System.Linq;
using DG.Tweening;
using DG.Tweening.Plugins.Options;
using MoreMountains.NiceVibrations;
using UnityEngine;
using UnityEngine.UI;

public class GameOverUI : UIPanel 
{
	public Animator GameOverSequence;
	public Text TotalOrbsCurrentRun;
	public Text TotalOrbs;
	public Text CurrentScore;
	public Text BestScore;
	public GameObject BestScoreCrown;
	public GameObject ShopCounter;
	public GameObject RemoveAdsButton;
	public GameObject CurrentOrbsDynamic;
	public RectTransform TimerIcon, WatchToDoubleIcon, WatchToDoubleBGGlow;
	public MainMenuUI MenuUI;
	public CanvasGroup RightPanel;

	public void ResetAnimationsAndStartGame(){
		// Stops the timer tick loop before the restart coroutine starts; the panel deactivates 1.5
		// seconds later.
		DOTween.Kill("ResetGame");
		GameOverSequence.enabled = true;
		RightPanel.interactable = false;
		GameOverSequence.Play("Idle");
		GenericSingleton<MainLoop>.Instance.StartCoroutine(GenericSingleton<MainLoop>.Instance.restartAfterGameOverScreen());
		DOTween.Sequence().AppendInterval(1.5f).AppendCallback(delegate{
			DeactivatePanel();
		}).Play();
		DOTween.Kill("WatchToDouble", true);
		DOTween.Kill("WatchToDoubleGlow");
		DOTween.Kill("AddOrbs", true);
	}

	public void AddOrbsToBank(){
		// With no orbs this run, nothing animates and the bank label keeps its current text.
		if( GenericSingleton<MainLoop>.Instance.FragmentsCollectedDuringRun > 0 ){
			// The flying counter is moved, so its start position is saved and restored when the
			// sequence completes.
			Vector3 prevPos = CurrentOrbsDynamic.transform.position;
			CurrentOrbsDynamic.Activate();
			// Killing without completing drops a previous fly-in without running its reset
			// callback.
			DOTween.Kill("AddOrbs");
			// Timeline: the counter flies to the bank over 0.4s and fades out from 0.2s to 0.4s;
			// at 0.4s the bank text scrambles to the saved total while pulsing to 1.2x and back
			// over 0.1s.
			DOTween.Sequence()
			.Append(
				CurrentOrbsDynamic.transform.DOMove(TotalOrbs.transform.parent.position, .4f)
			).Insert(.2f, CurrentOrbsDynamic.GetComponent<CanvasGroup>().DOFade(0, .2f))
			.Insert(.4f, 
				TotalOrbs.DOText(PlayerDataManager.playerData.TotalFragments.ToString(), .1f, true, ScrambleMode.Numerals)
				.OnStart(delegate{ GenericSingleton<MainLoop>.Instance.OnOrbsCounterStart.Invoke(); })
			).Insert(.4f,

				TotalOrbs.transform.DOScale(1.2f * Vector3.one, .05f).SetLoops(2, LoopType.Yoyo)
			).SetId("AddOrbs")
			.Play()
			.OnComplete(delegate{
				CurrentOrbsDynamic.Deactivate();
				CurrentOrbsDynamic.transform.position = prevPos;
				CurrentOrbsDynamic.GetComponent<CanvasGroup>().DOFade(1, 0);
				TotalOrbs.transform.DOScale(Vector3.one, 0);
				GenericSingleton<MainLoop>.Instance.OnOrbsCounterStop.Invoke();
			});
		}
	}

	public void TriggerSlideInAudio(){
		GenericSingleton<MainLoop>.Instance.AudioController.TriggerAudio("nav_transition");
	}

	public void SetScore(){
		// The score scrambles up over one second, with start and stop events around the counting.
		int meters = GenericSingleton<MainLoop>.Instance.calculateMeters();
		CurrentScore.DOText(meters.ToString(), 1, false, ScrambleMode.Numerals)
		.OnComplete(delegate{
			GenericSingleton<MainLoop>.Instance.OnMeterIncrementStop.Invoke();
		}).OnStart(delegate{
			GenericSingleton<MainLoop>.Instance.OnMeterIncrement.Invoke();
		});
		
		TotalOrbsCurrentRun.SetText( GenericSingleton<MainLoop>.Instance.FragmentsCollectedDuringRun.ToString());
		CurrentOrbsDynamic.transform.GetChild(0).GetComponent<Text>().SetText(GenericSingleton<MainLoop>.Instance.FragmentsCollectedDuringRun.ToString());
		// Thousands separators: 12345 shows as "12,345".
		BestScore.SetText(PlayerDataManager.playerData.HighScore.ToString("#,##0"));
		// The crown shows when this run matches the stored best or no best is stored.
		if(meters == PlayerDataManager.playerData.HighScore || PlayerDataManager.playerData.HighScore == 0){
			BestScoreCrown.Activate();
		}else{
			BestScoreCrown.Deactivate();
		}
		CurrentOrbsDynamic.GetComponentInChildren<Text>().SetText(GenericSingleton<MainLoop>.Instance.FragmentsCollectedDuringRun.ToString());

		// Completing the old loops first keeps repeated calls from stacking rotations on the
		// icons.
		DOTween.Kill("WatchToDouble", true);
		DOTween.Kill("WatchToDoubleGlow", true);
		WatchToDoubleIcon.DOLocalRotate( new Vector3(0,0,-7), 1, RotateMode.Fast).SetLoops(-1, LoopType.Yoyo).SetId("WatchToDouble");
		WatchToDoubleBGGlow.DOLocalRotate( new Vector3(0,0,360), 20, RotateMode.LocalAxisAdd).SetLoops(-1, LoopType.Restart).SetId("WatchToDoubleGlow");
	}

	public void StartTimer(){
		GenericSingleton<MainLoop>.Instance.OnReplayButtonActive.Invoke();
		RightPanel.interactable = true;
		PlayerDataManager.playerData.RateUsFlow.PromptRateUs();

		PlayerDataManager.playerData.ScheduleLocalNotifications();
		// Loops forever once a second: pulse the timer icon, fire a light haptic and raise
		// OnTimerTick, until something kills "ResetGame".
		DOTween.Sequence()
		.AppendCallback(delegate{
			TimerIcon.DOScale(Vector3.one * 1.1f, .05f).OnComplete(delegate{
				TimerIcon.DOScale(Vector3.one, .05f);
			});
			MMVibrationManager.Haptic(HapticTypes.LightImpact);
			GenericSingleton<MainLoop>.Instance.OnTimerTick.Invoke();
		}).AppendInterval(1).SetLoops(-1).SetId("ResetGame");
		// The animator is switched off half a second later so it stops driving the panel; later
		// exit paths re-enable it before playing "Idle".
		DOTween.Sequence().AppendInterval(.5f).AppendCallback(delegate {
			GameOverSequence.enabled = false;
		}).Play();
	}

	public void OnPanelActivate(){
		CurrentOrbsDynamic.Deactivate();
		// TotalFragments already includes this run's orbs, so subtracting them shows the pre-run
		// total: 50 banked with 10 from this run shows 40.
		TotalOrbs.SetText(PlayerDataManager.playerData.TotalFragments - GenericSingleton<MainLoop>.Instance.FragmentsCollectedDuringRun);
		// The double offer needs an ad that is ready, not being requested and has a reward
		// available; otherwise the icon is hidden and an "Ad_missed" event is logged.
		if(GenericSingleton<AdsManager>.Instance.adRewardIsReady && !GenericSingleton<AdsManager>.Instance.adRewardIsRequesting && GenericSingleton<AdsManager>.Instance.HasRewardAvailable()){
			WatchToDoubleIcon.gameObject.Activate();
		}else{
			WatchToDoubleIcon.gameObject.Deactivate();			
			Firebase.Analytics.FirebaseAnalytics.LogEvent("Ad_missed", new Firebase.Analytics.Parameter("Ad_type", "X2"), new Firebase.Analytics.Parameter("Ad_unit", GenericSingleton<AdsManager>.Instance.currentRewardId));
		}

		GameOverSequence.enabled = true;
		GameOverSequence.Play("GameOverSequence");
		SetShopCounter();
		if( PlayerDataManager.playerData.IsPremiumUser ){
			RemoveAdsButton.Deactivate();
		}
	}

	public void SetShopCounter(){
		// Counts PurchasableItems entries whose value is false; the badge shows that count and is
		// hidden at zero.
		int counter = PlayerDataManager.playerData.PurchasableItems.Where(x => x.Value == false).ToList().Count;
		if(counter > 0 ){
			ShopCounter.Activate();
			ShopCounter.transform.GetChild(0).GetComponent<Text>().SetText(counter);
		}else{
			ShopCounter.Deactivate();
		}
	}


	public void OnClickRemoveAds(){
		MenuUI.OnClickRemoveAds();
	}

	public void OnClickWatchToDouble(){
		GenericSingleton<AdsManager>.Instance.ShowRewardX2();
	}

	public void OnAdOver(){
		WatchToDoubleIcon.gameObject.Deactivate();
		// One more copy of the run's orbs goes into the bank, and the run count doubles: 10
		// collected adds 10 more, and the labels then read "+20".
		PlayerDataManager.playerData.TotalFragments += GenericSingleton<MainLoop>.Instance.FragmentsCollectedDuringRun;
		GenericSingleton<MainLoop>.Instance.FragmentsCollectedDuringRun *= 2;
		if(GenericSingleton<AnalyticsManager>.Instance.isReady){
			Firebase.Analytics.FirebaseAnalytics.LogEvent("Earn_currency","orbs", GenericSingleton<MainLoop>.Instance.FragmentsCollectedDuringRun);
		}
		// Saving happens before the fly-in animation, so the bank total is stored whatever the
		// animation does.
		PlayerDataManager.SavePlayerData();
		TotalOrbsCurrentRun.SetText("+" + GenericSingleton<MainLoop>.Instance.FragmentsCollectedDuringRun.ToString());
		CurrentOrbsDynamic.transform.GetChild(0).GetComponent<Text>().SetText("+" +  GenericSingleton<MainLoop>.Instance.FragmentsCollectedDuringRun.ToString());
		AddOrbsToBank();
	}

	public void OnClickBack(){
		// Stops all panel loops and blocks input before leaving for the menu.
		DOTween.Kill("ResetGame");
		DOTween.Kill("WatchToDouble", true);
        DOTween.Kill("WatchToDoubleGlow");
		DOTween.Kill("AddOrbs", true);
		RightPanel.interactable = false;
		// The main loop is told immediately; the panel deactivates after 0.8s, and after
		// FadeOutTime more the menu panel and MenuUI are activated.
		DOTween.Sequence()
		.AppendCallback(delegate{
			GenericSingleton<MainLoop>.Instance.backToMenuButtonPressed();
		}).AppendInterval(.8f)
		.AppendCallback(delegate{
			DeactivatePanel();
		})
		.AppendInterval(FadeOutTime).OnComplete(delegate{
			GenericSingleton<MainLoop>.Instance.MenuPanel.Activate();
			MenuUI.ActivatePanel();
		});
		GameOverSequence.enabled = true;
		GameOverSequence.Play("Idle");
	}

	public void OnClickPlayButton(){
		DOTween.Kill("ResetGame");
		// The tick loop is killed at once; the restart runs after 0.07s.
		DOTween.Sequence().AppendInterval(.07f).AppendCallback(delegate{
			ResetAnimationsAndStartGame();
		}).Play();
	}
}
