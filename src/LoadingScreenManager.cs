/*
 * Runs the opening splash and shutter animation when a scene starts. OnEnable hides the splash
 * panel in the main-scene case, then Start builds a DOTween sequence that shows the panel, hides
 * it, waits out its fade and starts MainLoop.Instance's shutter-open coroutine. The branch taken
 * depends on the scene's build index and GameLoader's config flags.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.SceneManagement;

public class LoadingScreenManager : MonoBehaviour
{
	public UIPanel SplashScreen;
	public float TimeGapAfterLogoFadeOut = 2f, SplashScreenDuration=2f;
	void OnEnable()
	{
		// This is the exact negation of the check in Start, so both branches of Start begin with
		// the panel hidden only in this case.
		if (SceneManager.sceneCountInBuildSettings == 1 || SceneManager.GetActiveScene ().buildIndex == 1) 
		{
			SplashScreen.DeactivatePanel ();
		}
	}
	void Start()
	{
        if (SceneManager.sceneCountInBuildSettings > 1 && SceneManager.GetActiveScene().buildIndex != 1)
        {
            // Overrides the inspector value, so other scenes show the splash for half a second.
            SplashScreenDuration = 0.5f;
            DOTween.Sequence().AppendCallback(() => SplashScreen.ActivatePanel())
                              .AppendInterval(SplashScreenDuration)
                              .AppendCallback(() => SplashScreen.DeactivatePanel())
                              .AppendInterval(SplashScreen.FadeOutTime)
                              .AppendCallback(() => StartCoroutine(MainLoop.Instance.shutterOpenAnim(true)))
                              .Play();
        }
        else
        {
            if (GameLoader.CurrentGameConfig.EnableMainSceneLoading)
            {
                if (GameLoader.CurrentGameConfig.SplashScreenFadeOutOnly)
                {
                    // The logo appears at once; with the default duration of 2 the shutter opens
                    // after 2 + 0.5 + 0.3 = 2.8 s.
                    SplashScreen.FadeInTime = 0f;
                    SplashScreen.FadeOutTime = 0.5f;
                    TimeGapAfterLogoFadeOut = 0.3f;
                    DOTween.Sequence().AppendCallback(() => SplashScreen.ActivatePanel())
                                      .AppendInterval(SplashScreenDuration)
                                      .AppendCallback(() => SplashScreen.DeactivatePanel())
                                      .AppendInterval(SplashScreen.FadeOutTime)
                                      .AppendInterval(TimeGapAfterLogoFadeOut)
                                      .AppendCallback(() => StartCoroutine(MainLoop.Instance.shutterOpenAnim(true)))
                                      .Play();
                }
                else
                {
                    SplashScreenDuration = 2f;
                    // The one-second lead delay means the panel shows about 1 s after Start.
                    DOTween.Sequence().AppendInterval(1f)
                                      .AppendCallback(() => SplashScreen.ActivatePanel())
                                      .AppendInterval(SplashScreenDuration)
                                      .AppendCallback(() => SplashScreen.DeactivatePanel())
                                      .AppendInterval(SplashScreen.FadeOutTime)
                                      .AppendCallback(() => StartCoroutine(MainLoop.Instance.shutterOpenAnim(true)))
                                      .Play();
                }
            }
            else
            {
                // With main-scene loading off, no splash is shown and the shutter opens
                // immediately.
                StartCoroutine(MainLoop.Instance.shutterOpenAnim(true));
            }
        }
	}
}
