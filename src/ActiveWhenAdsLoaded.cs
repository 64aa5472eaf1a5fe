/*
 * Shows or hides this object's first child according to whether an ad of the chosen kind is ready.
 * Start copies the current readiness flag from AdsManager. After that, only the ad SDK's events
 * change the state: a loaded event marks the ad ready, and a closed or dismissed event marks it
 * not ready. Handlers for both ad kinds are attached only while the component is enabled, and each
 * handler ignores events for the kind not selected in type.
 */
using UnityEngine;

public class ActiveWhenAdsLoaded :MonoBehaviour {

	[SerializeField]
	private AdsType type;
	[SerializeField]
	private bool showOnLoaded = true;

	/// <summary>
	/// With showOnLoaded false the mapping inverts, so a ready ad hides the child; the object needs
	/// at least one child or GetChild throws.
	/// </summary>
	private void Active(bool active){
		transform.GetChild (0).gameObject.SetActive (showOnLoaded ? active : !active);
	}

	void Start () {
		// Banner is not handled, so the child keeps whatever active state it had in the scene.
		switch (type) {
		case AdsType.Banner :
			Debug.LogWarning ("Banner not supported yet !");
			break;
		case AdsType.Interstitial :
			Active (AdsManager.Instance.adInterstitialIsReady);
			break;
		case AdsType.Reward :
			Active (AdsManager.Instance.adRewardIsReady);
			break;
		}
	}

	void OnEnable()
	{
		MoPubManager.OnRewardedVideoLoadedEvent += OnRewardedVideoLoadedEvent;
        MoPubManager.OnRewardedVideoClosedEvent += OnRewardedVideoClosedEvent;

		MoPubManager.OnInterstitialLoadedEvent += OnInterstitialLoadedEvent;
        MoPubManager.OnInterstitialDismissedEvent += OnInterstitialDismissedEvent;
	}

	void OnDisable()
	{
		MoPubManager.OnRewardedVideoLoadedEvent -= OnRewardedVideoLoadedEvent;
        MoPubManager.OnRewardedVideoClosedEvent -= OnRewardedVideoClosedEvent;

        MoPubManager.OnInterstitialLoadedEvent -= OnInterstitialLoadedEvent;
        MoPubManager.OnInterstitialDismissedEvent -= OnInterstitialDismissedEvent;
	}

	private void OnRewardedVideoLoadedEvent(string adUnitId)
    {
		if (type != AdsType.Reward) return;

			Debug.Log ("Reward LOADED");
			Active (true);
    }

	private void OnRewardedVideoClosedEvent(string adUnitId)
    {
		if (type != AdsType.Reward)	return;

		Active(false);

    }

	private void OnInterstitialLoadedEvent(string adUnitId)
    {
		if (type != AdsType.Interstitial) return;

		Debug.Log ("Interstitial LOADED");
		Active(true);
    }

	private void OnInterstitialDismissedEvent(string adUnitId)
    {
		if (type != AdsType.Interstitial) return;

        Active(false);
    }
}
