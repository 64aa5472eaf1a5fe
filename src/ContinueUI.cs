/*
 * Drives the panel shown when a run ends, offering a continue. It scrambles the run's meters and
 * the saved high score into two labels, then runs a five-second countdown that pulses a circle,
 * vibrates and raises tick events. The countdown sequence carries the id "WatchAdsCounter", so
 * either button can stop it by id. When it runs out, or the player skips, the run is tracked as
 * over. An interstitial is shown if it is ready and the player isn't premium; otherwise a missed
 * ad is logged for non-premium players and game over fires at once.
 */
using MoreMountains.NiceVibrations;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class ContinueUI : UIPanel {
    public Text CurrentScore;
    public Text BestScore;
    public Text TimerText;
    public Image TimerImage;
    public RectTransform TimerCircle;
    /// <summary>
    /// Saved in OnPanelActivate before any pulse, so the timeout and skip paths can restore the
    /// circle's resting size; OnClickSkip depends on this having been set first.
    /// </summary>
    private Vector3 timerCircleScale;

    public void OnPanelActivate() {
        var metersRan = GenericSingleton<MainLoop>.Instance.calculateMeters();
        string currentScoreString = metersRan.ToString();

        // Both labels start scrambling at the same moment, so OnMeterIncrement and
        // OnMeterIncrementStop each fire twice, once per label.
        CurrentScore
            .DOText(currentScoreString, 2f, false, ScrambleMode.Numerals)
            .OnStart(() => {
                GenericSingleton<MainLoop>.Instance.OnMeterIncrement.Invoke();
            })
            .OnComplete(() => {
                GenericSingleton<MainLoop>.Instance.OnMeterIncrementStop.Invoke();
            });

        string BestScoreString = PlayerDataManager.playerData.HighScore.ToString();
        BestScore
            .DOText(BestScoreString, 2f, false, ScrambleMode.Numerals)
            .OnStart(() => {
                GenericSingleton<MainLoop>.Instance.OnMeterIncrement.Invoke();
            })
            .OnComplete(() => {
                GenericSingleton<MainLoop>.Instance.OnMeterIncrementStop.Invoke();
            });

        // One value sets the fill time, the starting label and the loop count, which keeps all
        // three in step: five loops of a tick plus a one-second wait take five seconds, the same
        // as the fill.
        int duration = 5;

        CanvasGroup timerCg = TimerCircle.GetComponent<CanvasGroup>();
        timerCg.interactable = true;
        TimerImage.DOFillAmount(1f, duration);
        TimerText.SetText(duration);

        timerCircleScale = TimerCircle.localScale;
        // Each loop runs its tick before its wait, so the first decrement is immediate. Starting
        // from 5, the label shows 4 at 0 s, 3 at 1 s and so on, until 0 at 4 s; the sequence then
        // completes at 5 s.
        DOTween.Sequence()
             .AppendCallback(() => {
                 TimerCircle.DOScale(timerCircleScale * 1.1f, 0.05f)
                     .OnComplete(() => {
                         TimerCircle.DOScale(timerCircleScale, 0.05f);
                     });

                 // The count lives only in TimerText, which is read back on every tick. It must
                 // hold a number, seeded by SetText(duration).
                 TimerText.SetText(TimerText.text.ToInt() - 1);
                 MMVibrationManager.Haptic(HapticTypes.LightImpact);

                 // With a duration of 5, this fires for 4, 3, 2 and 1, four times in all, and
                 // OnTimerOver fires once, on the fifth tick.
                 if (TimerText.text.ToInt() > 0) {
                     GenericSingleton<MainLoop>.Instance.OnTimerTick.Invoke();
                 }

                 if (TimerText.text.ToInt() == 0) {
                     GenericSingleton<MainLoop>.Instance.OnTimerOver.Invoke();
                 }
            })
            .AppendInterval(1)
            .SetLoops(duration)
            .OnComplete(() => {
                // Reached only when the countdown runs to its end, because the buttons kill the
                // sequence without completing it.
                timerCg.interactable = false;
                TimerCircle.DOScale(timerCircleScale, 0f);
                TimerImage.DOFillAmount(0f, 0f);
                TimerCircle.DOKill();
                GenericSingleton<AnalyticsManager>.Instance.TrackRunOver();

                // The interstitial is shown only when it is loaded, no request is pending and the
                // player isn't premium.
                if (GenericSingleton<AdsManager>.Instance.adInterstitialIsReady &&
                    !GenericSingleton<AdsManager>.Instance.adInterstitialIsRequesting &&
                    !PlayerDataManager.playerData.IsPremiumUser
                ) {
                    GenericSingleton<AdsManager>.Instance.ShowInterstitial();
                } else {
                    if (!PlayerDataManager.playerData.IsPremiumUser) {
                        Firebase.Analytics.FirebaseAnalytics.LogEvent("Ad_missed", new Firebase.Analytics.Parameter[] {
                            new Firebase.Analytics.Parameter("Ad_type", "Interstitial"),
                            new Firebase.Analytics.Parameter("Ad_unit", GenericSingleton<AdsManager>.Instance.currentInterstitialId),
                        });
                    }
                    GenericSingleton<MainLoop>.Instance.OnGameOver.SafeInvoke();
                }
            })
            .SetId("WatchAdsCounter");
    }

    public void OnClickRewardVideo() {
        // Stopping the countdown here also keeps its timeout work, including the interstitial and
        // game over, from running.
        DOTween.Kill("WatchAdsCounter");
        GenericSingleton<MainLoop>.Instance.hasUsedContinue = true;
        GenericSingleton<AdsManager>.Instance.ShowRewardRevive();
    }

    public void OnRewardVideoOver() {
        DeactivatePanel();
        // Closes both this panel and the parent panel before MainLoop's reward callback runs.
        transform.parent.GetComponent<UIPanel>().DeactivatePanel();
        GenericSingleton<MainLoop>.Instance.rewardVideoRewardCallback();
    }

    public void OnInterstitialVideoOver() {
        DeactivatePanel();
        // Unlike the reward path, the parent panel is reopened here before game over fires.
        transform.parent.GetComponent<UIPanel>().ActivatePanel();
        GenericSingleton<MainLoop>.Instance.OnGameOver.SafeInvoke();
    }

    public void OnClickSkip() {
        // Killing the sequence skips its OnComplete, so the same cleanup and ad logic is repeated
        // here.
        DOTween.Kill("WatchAdsCounter");
        CanvasGroup timerCg = TimerCircle.GetComponent<CanvasGroup>();
        timerCg.interactable = false;
        // As on the timeout, the circle gets its scale back for the next countdown.
        TimerCircle.DOScale(timerCircleScale, 0f);
        TimerImage.DOFillAmount(0f, 0f);
        TimerCircle.DOKill();
        GenericSingleton<AnalyticsManager>.Instance.TrackRunOver();

        if (GenericSingleton<AdsManager>.Instance.adInterstitialIsReady &&
            !GenericSingleton<AdsManager>.Instance.adInterstitialIsRequesting &&
            !PlayerDataManager.playerData.IsPremiumUser
        ) {
            GenericSingleton<AdsManager>.Instance.ShowInterstitial();
        } else {
            if (!PlayerDataManager.playerData.IsPremiumUser) {
                Firebase.Analytics.FirebaseAnalytics.LogEvent("Ad_missed", new Firebase.Analytics.Parameter[] {
                            new Firebase.Analytics.Parameter("Ad_type", "Interstitial"),
                            new Firebase.Analytics.Parameter("Ad_unit", GenericSingleton<AdsManager>.Instance.currentInterstitialId),
                });
            }
            GenericSingleton<MainLoop>.Instance.OnGameOver.SafeInvoke();
        }
    }
}
