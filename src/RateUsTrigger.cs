/*
 * Asks the player through a popup whether they like the game. Yes logs an analytics event, marks
 * the app rated, opens the store page and saves player data. No opens a second popup whose Yes
 * starts a feedback email and whose No only logs an event. Once isAppRated is true, later calls
 * return at once.
 */
using UnityEngine;
using Facebook.Unity;
using System;

[Serializable]
public class RateUsTrigger {

	public bool isAppRated = false;

    public RateUsTrigger()
    {
    }

    public void PromptRateUs(){
		if (isAppRated)
			return;

		// The store link is built from the app's identifier here and captured by the Yes handler
		// below.
		string appurl = string.Format ("market://details?id={0}", Application.identifier);


		MNPopup rateUs = new MNPopup (LocalizedText.GetLocalizedText("Do you like Slashrun?"), string.Empty);


		// Handlers run only when a button is pressed after Show, so building the popups has no
		// side effects.
		rateUs.AddAction (LocalizedText.GetLocalizedText("No"), delegate  {

			MNPopup feedback = new MNPopup (LocalizedText.GetLocalizedText("Do you want to tell us why?"), string.Empty);


			feedback.AddAction (LocalizedText.GetLocalizedText("No"), delegate  {
				//event log
				Firebase.Analytics.FirebaseAnalytics.LogEvent("Rating","Response","Nothing");

			});



			feedback.AddAction (LocalizedText.GetLocalizedText("Yes"), delegate  {
				UM_ShareUtility.SendMail(LocalizedText.GetLocalizedText("My feedback on Slashrun"), LocalizedText.GetLocalizedText("I think Slashrun is..."), "contact@studio.example");
				//event log
				Firebase.Analytics.FirebaseAnalytics.LogEvent("Rating","Response","Email");

			});

			feedback.Show();
		});


		rateUs.AddAction (LocalizedText.GetLocalizedText("Yes"), delegate {
			// The flag is set before saving so the saved player data already records the rating.
			isAppRated = true;
			//event log
			Firebase.Analytics.FirebaseAnalytics.LogEvent("Rating","Response","App_rating");
			Application.OpenURL (appurl);
			PlayerDataManager.SavePlayerData();
		});

		// Every branch also requires a high score, so the popup appears only on a high-score run
		// whose runNumber is 8 or at least 15; for example, run 12 never shows it, while run 30
		// does.
		if (PlayerDataManager.playerData.runNumber >= 50 && MainLoop.Instance.isHighScore)
			rateUs.Show();
		else if (PlayerDataManager.playerData.runNumber >= 20 && MainLoop.Instance.isHighScore)
			rateUs.Show();
		else if (PlayerDataManager.playerData.runNumber >= 15 && MainLoop.Instance.isHighScore)
			rateUs.Show();
		else if (PlayerDataManager.playerData.runNumber == 8 && MainLoop.Instance.isHighScore)
			rateUs.Show();


    }
}
