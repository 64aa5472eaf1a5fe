/*
 * Shows the fragment count collected in the current run each time it changes, then hides it again
 * after a short delay. It also unlocks purchasable items as the running total reaches their
 * prices. An unlock adds the item to the player data as not yet bought, removes it from the price
 * list, and slides in a notification bar that holds the panel open until the bar slides out again.
 */
using MoreMountains.NiceVibrations;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class OrbsMeter : UIPanel
{
    public Text OrbsText;
    public RectTransform NotificationBar;

    [Range(0.2f, 10f)]
    public float TimeToDisappear = 1f;

    [Range(0f, 1f)]
    public float NotificationSlideInTime = .5f;

    [Range(0f, 1f)]
    public float NotificationSlideOutTime = .5f;

    [Range(0f, 10f)]
    public float NoticationStayOnScreenTime = 3f;

    public void OnOrbsUpdate()
    {
        // The earlier hide sequence is killed so that each new orb restarts the timer instead of
        // hiding the panel early. While a notification shows, its own end hides the panel.
        DOTween.Kill("Orbs");
        ActivatePanel();
        OrbsText.SetText(MainLoop.Instance.FragmentsCollectedDuringRun);
        // While a notification is showing, no hide timer is started; the notification's own end
        // hides the panel.
        if (!DOTween.IsTweening("Notification"))
        {
            DOTween.Sequence().AppendInterval(TimeToDisappear).AppendCallback(() =>
            {
                DeactivatePanel();
            }).SetId("Orbs").Play();
        }

        // Adds the saved total to this run's count, for example 900 + 150 = 1050, and compares it
        // with the first entry's price. At most one item unlocks per call, even if several prices
        // are reached.
        float fragments = PlayerDataManager.playerData.TotalFragments + MainLoop.Instance.FragmentsCollectedDuringRun;

        if (CustomizationUI.PriceCollection.Count > 0)
        {
            var nextItem = CustomizationUI.PriceCollection[0];
            if (fragments >= nextItem.Value.Value)
            {
                NotificationBar.GetChild(0).GetComponent<Text>()
                    .SetText(LocalizedText.GetLocalizedText(string.Format("NEW {0} UNLOCKED", nextItem.Key.ToString().ToUpper())) + "!");

                PlayerDataManager.playerData.PurchasableItems.Add(new System.Collections.Generic.KeyValuePair<string, bool>(nextItem.Value.Key, false));
                CustomizationUI.PriceCollection.RemoveAt(0);
                // Both older sequences are killed so that an earlier hide cannot close the panel
                // during the new notification.
                DOTween.Kill("Notification");
                DOTween.Kill("Orbs");
                DOTween.Sequence().AppendCallback(()=>{ShowNotification();}).AppendInterval(NoticationStayOnScreenTime).AppendCallback(()=>{
                    HideNotification();
                    DeactivatePanel();
                }).SetId("Notification").Play();
            }
        }
    }

    public void ShowNotification()
    {
        // A pivot x of 0 slides the bar in, and 1 slides it back out.
        NotificationBar.DOPivotX(0f, NotificationSlideInTime);
    }

    public void HideNotification()
    {
        NotificationBar.DOPivotX(1f, NotificationSlideOutTime);
    }
}
