/*
 * Chooses a graphics configuration once per run and, on the first launch of a multi-scene build,
 * shows a splash and loads scene 1. OnEnable runs SetGameConfig while the static IsInitialized is
 * false. Start then plays the splash fade before the async load, or destroys this object when
 * neither step is needed. The static fields keep the chosen config across scenes.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameLoader : MonoBehaviour
{
	public UIPanel Splash;

	[Header("Android Graphics Buckets")]
	public AndroidGraphicsBucket High = new AndroidGraphicsBucket();
	public AndroidGraphicsBucket Medium = new AndroidGraphicsBucket();
	public AndroidGraphicsBucket Low = new AndroidGraphicsBucket();

	public List<GameConfig> GameConfigs = new List<GameConfig>();
	public static int CurrentConfigIndex;
	public static GameConfig CurrentGameConfig;
	public static bool IsInitialized;

	void OnEnable()
	{
		if (!GameLoader.IsInitialized)
		{
			this.SetGameConfig();
		}
		if (SceneManager.sceneCountInBuildSettings == 1
			|| SceneManager.GetActiveScene().buildIndex == 1)
		{
			Splash.isActiveOnStart = false;
		}
	}

	void SetGameConfig()
	{
		// Buckets are tried from High down, giving index 3, 2, 1 or 0, so GameConfigs needs at
		// least four entries.
		if (High.CanThisDeviceHandle())
		{
			GameLoader.CurrentConfigIndex = 3;
		}
		else if (Medium.CanThisDeviceHandle())
		{
			GameLoader.CurrentConfigIndex = 2;
		}
		else if (Low.CanThisDeviceHandle())
		{
			GameLoader.CurrentConfigIndex = 1;
		}
		else
		{
			GameLoader.CurrentConfigIndex = 0;
		}
		GameLoader.CurrentGameConfig = this.GameConfigs[GameLoader.CurrentConfigIndex];
		if (SceneManager.sceneCountInBuildSettings == 1)
		{
			GameLoader.CurrentGameConfig.EnableMainSceneLoading = true;
		}
		GameLoader.CurrentGameConfig.Initialize();
	}

	void Start()
	{
		if (SceneManager.sceneCountInBuildSettings > 1 &&
			!GameLoader.IsInitialized &&
			SceneManager.GetActiveScene().buildIndex == 0)
		{
			DOTween.Sequence().AppendCallback(delegate ()
			{
				this.Splash.ActivatePanel();
			}).AppendInterval(this.Splash.FadeInTime).AppendCallback(delegate ()
			{
				this.StartCoroutine(this.LoadMainGameScene());
			}).Play();
		}
		else
		{
			Destroy(this.gameObject);
		}
	}

	IEnumerator LoadMainGameScene()
	{
		AsyncOperation asyncLoad = SceneManager.LoadSceneAsync(1);
		yield return new WaitUntil(() => asyncLoad.progress < 1);
		GameLoader.IsInitialized = true;
	}
}
