/*
 * Runs the in-game gesture tutorial as a chain of steps (first jump, triple jump, slash,
 * long-distance slash, long jump). Each step shows an instruction panel and text, may slow time,
 * and then waits for a tap or an enemy slash. startTutorialAnim sets waitingForInput only after a
 * delayed DOTween sequence. Update then polls taps and passes them to OnPlayerJump, while slash
 * results arrive through OnTutorialEnemySlash. Both paths end in closeCurrentTutorial, which
 * restores time scale and audio and hides the panels. currentTuto, waitingForInput and string
 * tween ids link the start and stop calls.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using DG.Tweening;
using System.Collections.Generic;
using Firebase.Analytics;

public class GestureTutorialUI : UIPanel
{
	public Image GestureTutImage;
	public TutoType currentTuto;
	/// <summary>
	/// Passed to ApplyLowFrequencyCutoff once slow motion reaches its low point;
	/// closeCurrentTutorial sets the cutoff back to 0.
	/// </summary>
	public float LowFrequencyCutoffValue = 100;

	private float speedFadeIn;
	/// <summary>
	/// Turns true only at the end of the TutorialAnims sequence; it gates tap polling in Update and
	/// decides success or cancel in the handlers.
	/// </summary>
	private bool waitingForInput;
	/// <summary>
	/// Lets init reset state only once, until initTutorialNeeded clears it.
	/// </summary>
	private bool initDone;
	private float maxTapX;

	/// <summary>
	/// Counts presses handled in Update, while lastJumpTutoDone holds the enum value of the last
	/// finished jump step. DoTutorial_Jump2And3 starts only when the two are equal; for example,
	/// Jump1 finished with one press leaves both at 1.
	/// </summary>
	private int lastJumpStarted;
	public int lastJumpTutoDone;

	public bool slashTutorialCanceled;
	public bool longSlashTutorialCanceled;

	public UIPanel TapAndHoldPanel;
	public UIPanel SlashAndSwipePanel;
	public UIPanel TextToDisplayPanel;

	public Image SlashImage;

	/// <summary>
	/// Edge flag so one held press triggers jumpNow only once.
	/// </summary>
	private bool isTappedNow;

	/// <summary>
	/// Record whether each slash tutorial ended in a kill; these are logged when later steps start.
	/// </summary>
	private bool firstEnemyKill;
	private bool longEnemyKill;

	public List<Sprite> GestureAnimFrames = new List<Sprite>();
	public float GestureSpriteChangeDelay = 0.4f;
	public Ease EaseType = Ease.OutBounce;

	private float showHideTextDuration = 0.5f;
	/// <summary>
	/// Pivot Y that places the text off screen; ShowTextPanel animates from it to -0.2.
	/// </summary>
	private float textHiddenY = 1f;

	/// <summary>
	/// The integer values matter because OnPlayerJump stores them in lastJumpTutoDone, which is
	/// compared with a press count.
	/// </summary>
	public enum TutoType
	{
		None = 0,
		Jump1 = 1,
		Jump2 = 2,
		Jump3 = 3,
		Slash = 4,
		SlashLongDistance = 5,
		LongJump = 6,
		EndOfTutorial = 7,
	};


	void OnEnable()
	{
		// Any enemy slash marks the slash tutorial canceled, so DoTutorial_Slash is skipped;
		// endOfAllTutorials removes this listener.
		GenericSingleton<MainLoop>.Instance.OnEnemySlash.AddListener(CancelSlashTutorial);
	}

	/// <summary>
	/// Every DoTutorial_* step calls this, so it resets state and logs the start event only on the
	/// first call.
	/// </summary>
	public void init()
	{
		if (initDone)
			return;

		initDone = true;
		currentTuto = TutoType.None;
		waitingForInput = false;
		speedFadeIn = 0.2f;
		// Tap presses are limited by this value, half the screen width.
		maxTapX = Screen.width / 2f;

		lastJumpStarted = 0;
		lastJumpTutoDone = 0;

		isTappedNow = false;

		slashTutorialCanceled = false;
		longSlashTutorialCanceled = false;

		FirebaseAnalytics.LogEvent("Tutorial_start");
	}

	public void initTutorialNeeded() {
		initDone = false;
	}

	/// <summary>
	/// The callback reads currentTuto each time it runs. Jump steps start at -1 and alternate
	/// frames 0 and 1. Slash starts at 1 and cycles frames 2 to the last: with 4 frames it shows 2,
	/// 3, 2, 3. Any other step cycles all frames. The sequence loops forever under id Gesture until
	/// closeCurrentTutorial kills it.
	/// </summary>
	public void DoGestureAnim()
	{
		GenericSingleton<MainLoop>.Instance.gameMeter.GetComponent<Animator>().Play("GameMeter_anim_Close");

		int currentIndex = currentTuto == TutoType.Slash ? 1 : -1;
		DOTween.Sequence().AppendCallback(delegate {
			if (currentTuto == TutoType.Slash && currentIndex == GestureAnimFrames.Count - 1) {
				currentIndex = 1;
			}
			else if (((currentTuto == TutoType.Jump1 || currentTuto == TutoType.Jump2 || currentTuto == TutoType.Jump3) && currentIndex >= 1)
			|| currentIndex == GestureAnimFrames.Count - 1) {
				currentIndex = -1;
			}

			GestureTutImage.SetImage(GestureAnimFrames[++currentIndex]);
		}).SetDelay(GestureSpriteChangeDelay).SetLoops(-1).Play().SetId("Gesture");
	}

	/// <summary>
	/// While waiting, the first frame of a press within maxTapX jumps, counts the press and checks
	/// for completion. The frame after release sends a button-up for Jump.
	/// </summary>
	void Update()
	{
		if (waitingForInput) {
			if (GenericSingleton<FennoTor.SwipeController.SwipeController>.Instance.isTapPressWithMaxX(maxTapX)) {
				if (!isTappedNow) {
					GenericSingleton<MainLoop>.Instance.jumpNow();

					lastJumpStarted++;

					OnPlayerJump();
				}

				isTappedNow = true;
			}
			else {
				if (isTappedNow)
					UnityStandardAssets.CrossPlatformInput.CrossPlatformInputManager.SetButtonUp("Jump");
				
				isTappedNow = false;
			}
		}
	}

	/// <summary>
	/// Completes jump-type steps only. currentTuto is still read after closing to record progress
	/// and cap velocity, and is cleared last.
	/// </summary>
	public void OnPlayerJump()
	{	
		if (waitingForInput && currentTuto != TutoType.Slash && currentTuto != TutoType.SlashLongDistance && currentTuto != TutoType.None)
		{
			closeCurrentTutorial ();
			GenericSingleton<MainLoop>.Instance.endOfJumpTutorialsCallback ();

			lastJumpTutoDone = (int)currentTuto;
			waitingForInput = false;

			if (currentTuto == TutoType.Jump1)
				GenericSingleton<MainLoop>.Instance.safelyCapVelocity(6.4f);
			if (currentTuto == TutoType.Jump2)
				GenericSingleton<MainLoop>.Instance.StylizedText.TriggerTextAfterDelay(LocalizedText.GetLocalizedText("WELL DONE"), 2f);

			if (currentTuto == TutoType.LongJump) {
				GenericSingleton<MainLoop>.Instance.endOfLongJumpTutorialsCallback();
				GenericSingleton<MainLoop>.Instance.safelyCapVelocity(10.8f);
			}

			currentTuto = TutoType.None;
		}
	}

	/// <summary>
	/// Sets the kill flags, then resolves an active slash step. A kill during the prompt counts as
	/// success, and a kill before waitingForInput marks the step canceled. Afterwards it always
	/// marks the matching slash type canceled so that step never starts later.
	/// </summary>
	public void OnTutorialEnemySlash(SlashTutorialType type) {
		if (type == SlashTutorialType.Slash)
			firstEnemyKill = true;
		if (type == SlashTutorialType.LongDistance)
			longEnemyKill = true;

		if (currentTuto == TutoType.Slash)
		{
			if (waitingForInput) {
				GenericSingleton<MainLoop>.Instance.endOfSlashTutorialsCallback();
				GenericSingleton<MainLoop>.Instance.StylizedText.TriggerTextAfterDelay(LocalizedText.GetLocalizedText("AWESOME"), 0.1f);
			}
			else {
				CancelSlashTutorial();
			}

			closeCurrentTutorial();
			currentTuto = TutoType.None;
			waitingForInput = false;
		}
		else if (currentTuto == TutoType.SlashLongDistance)
		{
			if (waitingForInput)
				GenericSingleton<MainLoop>.Instance.StylizedText.TriggerText(LocalizedText.GetLocalizedText("LONG SHOT"));
			else {
				CancelLongSlashTutorial();
			}

			closeCurrentTutorial();
			currentTuto = TutoType.None;
			waitingForInput = false;
		}

		if (type == SlashTutorialType.Slash)
			CancelSlashTutorial();
		else if (type == SlashTutorialType.LongDistance)
			CancelLongSlashTutorial();
	}

	/// <summary>
	/// Restores Time.timeScale and DOTween.timeScale, kills every tutorial tween by id, resets the
	/// audio cutoff and fades the meter in.
	/// </summary>
	public void closeCurrentTutorial()
	{
		HideTextPanel();

		DOTween.defaultTimeScaleIndependent = true;
		
		Time.timeScale = 1f;
		DOTween.timeScale = 1f;

		DOTween.Kill("Gesture");
		DOTween.Kill("SlowMo");
		DOTween.Kill("SlowMoEnd");
		
		GenericSingleton<MainLoop>.Instance.putBackNormalJump();
		GenericSingleton<MainLoop>.Instance.endOfUnSlowmoForAMomentIfNeeded();

		DOTween.Kill("StartTutorial");
		DOTween.Kill("ShowController");
		DOTween.Kill("TutorialAnims");

		GenericSingleton<MainLoop>.Instance.StartCoroutine(GenericSingleton<MainLoop>.Instance.programMeterFadeIn());

		GenericSingleton<MainLoop>.Instance.AudioController.ApplyLowFrequencyCutoff(0);

		// Panel hiding waits showHideTextDuration so the text can slide out first. currentTuto is
		// read when the callback runs, not when it was scheduled. startTutorialAnim kills this id
		// so a new step's panel is not deactivated.
		DOTween.Sequence().AppendInterval(showHideTextDuration).AppendCallback(delegate {
			if (currentTuto == TutoType.Slash || currentTuto == TutoType.SlashLongDistance)
				HideSwipePanel();
			else
				HideTapAndHoldPanel();

			DeactivatePanel();
		}).SetId("CloseCurrentTutorial");
	}

	public void endOfAllTutorials()
	{
		closeCurrentTutorial();
		currentTuto = TutoType.None;
		waitingForInput = false;
			
		GenericSingleton<MainLoop>.Instance.OnEnemySlash.RemoveListener(CancelSlashTutorial);
	}


	public void CancelSlashTutorial() {
		slashTutorialCanceled = true;
	}

	public void CancelLongSlashTutorial() {
		longSlashTutorialCanceled = true;
	}

	/// <summary>
	/// Kills the pending prompt sequence before waitingForInput is set, but leaves currentTuto
	/// unchanged.
	/// </summary>
	public void CancelJump2Tutorial() {
		DOTween.Kill("TutorialAnims");
		GenericSingleton<MainLoop>.Instance.endOfJumpTutorialsCallback ();
	}

	public void DoTutorial_Jump1()
	{
		init();

		currentTuto = TutoType.Jump1;
		startTutorialAnim();

		GenericSingleton<MainLoop>.Instance.isCountingTutoJump = true;
		GenericSingleton<MainLoop>.Instance.TutoJumpCount = 0;
	}

	/// <summary>
	/// Only jumpNb 2 selects a step; any other value leaves currentTuto None and does nothing. It
	/// does not call init.
	/// </summary>
	public void DoTutorial_Jump2And3(int jumpNb)
	{
		if (currentTuto == TutoType.None && !waitingForInput && lastJumpStarted == lastJumpTutoDone) {
			if (jumpNb == 2)
				currentTuto = TutoType.Jump2;
			
			if (currentTuto != TutoType.None)
			{
				float slowMoDur = 0.3f;
				startSlowMoAnim(slowMoDur);
				DOTween.timeScale = 1f;

				startTutorialAnim();
			}
		}
	}

	public void DoTutorial_LongJump()
	{
		init();

		currentTuto = TutoType.LongJump;
		startTutorialAnim();

		FirebaseAnalytics.LogEvent("Tutorial_distant_enemy", "Kill", longEnemyKill.ToString());
	}

	public void DoTutorial_Slash()
	{
		if (!slashTutorialCanceled) {
			init();

			currentTuto = TutoType.Slash;
			startTutorialAnim();

			GenericSingleton<MainLoop>.Instance.isCountingTutoJump = false;

			FirebaseAnalytics.LogEvent("Tutorial_jump", new Parameter[] {
				new Parameter("Jumps", GenericSingleton<MainLoop>.Instance.TutoJumpCount)
			});
		}
	}

	public void DoTutorial_SlashLongDistance()
	{
		if (!longSlashTutorialCanceled)
		{
            init();

            currentTuto = TutoType.SlashLongDistance;
			startTutorialAnim();

			FirebaseAnalytics.LogEvent("Tutorial_first_enemy", "Kill", firstEnemyKill.ToString());
		}
	}

	public bool isJumpType(TutoType type) {
		return type == TutoType.Jump1 || type == TutoType.Jump2 ||
			type == TutoType.Jump3 || type == TutoType.LongJump;
	}


	/// <summary>
	/// Jump1 waits 1 s (0.5 + 0.5) before showing its prompt. The others show at once, then input
	/// opens after speedFadeIn (0.2 s once init has run).
	/// </summary>
	public void startTutorialAnim()
	{
		DOTween.timeScale = 1f;
		DOTween.Kill("CloseCurrentTutorial");

		waitingForInput = false;

		float delay = 0;
		if (currentTuto == TutoType.Jump1)
			delay = showHideTextDuration + 0.5f;

		ActivatePanel();

		DOTween.Sequence().AppendInterval(delay).AppendCallback(delegate
		{
			// first text
			if (currentTuto == TutoType.Jump1)
			{
				ShowTapAndHoldPanel();

				string textToShow = LocalizedText.GetLocalizedText("TAP & HOLD TO JUMP");
				ShowTextPanel(textToShow);
			}
			else if (currentTuto == TutoType.Jump2) // second text
			{
				ShowTapAndHoldPanel();

				string textToShow = LocalizedText.GetLocalizedText("TRY A TRIPLE JUMP!");

				// ShowTextPanel reads showHideTextDuration when it is called, so the triple-jump
				// text uses 0.25 s and the field is then restored.
				float tmpAnimDuration = showHideTextDuration;
				showHideTextDuration = 0.25f;
				ShowTextPanel(textToShow);
				showHideTextDuration = tmpAnimDuration;
			}
			else if (currentTuto == TutoType.Slash)
			{
				ShowSwipePanel();

				string textToShow = LocalizedText.GetLocalizedText("SWIPE IT TO SLASH IT");
				ShowTextPanel(textToShow);
			}
			else if (currentTuto == TutoType.LongJump)
			{
				HideSwipePanel();
				ShowTapAndHoldPanel();

				string textToShow = LocalizedText.GetLocalizedText("HOLD FOR LONG JUMP!");
				ShowTextPanel(textToShow);
			}
			else if (currentTuto == TutoType.SlashLongDistance)
			{
				ShowSwipePanel();

				// Child 0 is placed by screen aspect, tested in order. For example, an aspect
				// above aspect_iPhoneX gives offsetMin (700, 0) and offsetMax (0, 280).
				RectTransform rt = SlashAndSwipePanel.transform.GetChild(0).GetComponent<RectTransform>();
				if (rt)
				{
					float offsetX, offsetY = -280;
					if (CameraManager.aspect > CameraManager.aspect_iPhoneX) {
						offsetX = 700;
					}
					else if (CameraManager.aspect <= CameraManager.aspect_iPad) {
						offsetX = 300;
					}
					else if (CameraManager.aspect <= CameraManager.aspect_Wide3_2) {
						offsetX = 480;
						offsetY = -380;
					}
					else {
						offsetX = 490;
					}

					rt.offsetMin = new Vector2(offsetX, 0);
					rt.offsetMax = new Vector2(0, -offsetY);
				}

				string textToShow = LocalizedText.GetLocalizedText("SLASH DISTANT ENEMIES!");
				ShowTextPanel(textToShow);
			}

		}).AppendInterval(speedFadeIn).AppendCallback(delegate {
			waitingForInput = true;
		}).SetId("TutorialAnims");
	}


	/// <summary>
	/// With duration 0.3, Time.timeScale eases from 1 to 0.05 in 0.3 s, then from 0.05 to 0 in 0.6
	/// s, freezing play. Tweens made after defaultTimeScaleIndependent is set keep running, and
	/// OnUpdate holds DOTween.timeScale at 1.
	/// </summary>
	public void startSlowMoAnim(float duration)
	{
		DOTween.defaultTimeScaleIndependent = true;

		DOTween.To(delegate(float value) {
			Time.timeScale = value;
		}, 1.0f, 0.05f, duration).OnUpdate(delegate {
			DOTween.timeScale = 1f;
		}).SetEase(Ease.InCubic).SetId("SlowMo").OnComplete(delegate {

			GenericSingleton<MainLoop>.Instance.AudioController.ApplyLowFrequencyCutoff(LowFrequencyCutoffValue);

			DOTween.To(delegate(float value) {
				Time.timeScale = value;
			}, 0.05f, 0.0f, duration * 2).OnUpdate(delegate {
				DOTween.timeScale = 1f;
			}).SetEase(Ease.OutCubic).SetId("SlowMoEnd");

		});
	}

	/// <summary>
	/// Kills the slow-motion tweens only and leaves Time.timeScale unchanged.
	/// </summary>
	public void stopSlowmoIfNeeded()
	{
		DOTween.Kill("SlowMo");
		DOTween.Kill("SlowMoEnd");
		DOTween.timeScale = 1f;
		DOTween.defaultTimeScaleIndependent = true;
	}


	/// <summary>
	/// Child 1 is the effect and child 0 the hint image. Each 3.5 s loop (1 + 0.2 + 0.2 + 0.1 + 1.7
	/// + 0.2 + 0.1) repeats until HideTapAndHoldPanel kills ShowTapPanel.
	/// </summary>
	public void ShowTapAndHoldPanel()
	{
		TapAndHoldPanel.ActivatePanel();

		RectTransform rt_Effect = TapAndHoldPanel.transform.GetChild(1).GetComponent<RectTransform>();
		RectTransform rt_Panel = TapAndHoldPanel.transform.GetChild(0).GetComponent<RectTransform>();
		float effTime = 0.2f;
		float scl = 1.7f;
		float fadeTime = 0.1f;
		float checkTime1 = 1f;

		DOTween.Sequence().AppendInterval(checkTime1).Append(rt_Effect.DOScaleY(0.8f, effTime))
			.AppendInterval(effTime).Append(rt_Panel.GetComponent<Image>().DOFade(1, fadeTime))
			.Append(rt_Panel.DOScale(1f, scl))
			.Append(rt_Effect.DOScaleY(1f, effTime))
			.Append(rt_Panel.GetComponent<Image>().DOFade(0, fadeTime))
			.Play().SetId("ShowTapPanel").SetLoops(-1, LoopType.Restart);
	}

	public void HideTapAndHoldPanel()
	{
		DOTween.Kill("ShowTapPanel");

		TapAndHoldPanel.DeactivatePanel();
	}


	public void ShowSwipePanel()
	{
		SlashAndSwipePanel.ActivatePanel();
	}

	public void HideSwipePanel()
	{
		SlashAndSwipePanel.DeactivatePanel();
	}


	/// <summary>
	/// Snaps the pivot to hidden before sliding it in. It kills HideTextPanel first so that tween's
	/// OnComplete cannot deactivate the panel just shown.
	/// </summary>
	public void ShowTextPanel(string textToShow, bool showBG = true)
	{
		// 'announce' text animation
		RectTransform rt = TextToDisplayPanel.GetComponent<RectTransform>();

        rt.pivot = new Vector2(rt.pivot.x, textHiddenY);

		TextToDisplayPanel.transform.GetChild(0).GetComponent<Text>().SetText(textToShow);
		TextToDisplayPanel.GetComponent<Image>().gameObject.SetActive(showBG);
		TextToDisplayPanel.ActivatePanel();

		DOTween.Kill("HideTextPanel");
		rt.DOPivotY(-0.2f, showHideTextDuration).SetEase(Ease.Linear).SetId("ShowTextPanel");
	}

	/// <summary>
	/// Kills any slide-in still running; the panel is deactivated only when the slide-out
	/// completes.
	/// </summary>
	public void HideTextPanel()
	{
		DOTween.Kill("ShowTextPanel");

		RectTransform rt = TextToDisplayPanel.GetComponent<RectTransform>();
		rt.DOPivotY(textHiddenY, showHideTextDuration).OnComplete(delegate {
			TextToDisplayPanel.DeactivatePanel();
		}).SetEase(Ease.Linear).SetId("HideTextPanel");
	}
}
