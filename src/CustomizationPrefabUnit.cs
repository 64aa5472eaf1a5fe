/*
 * Shows one customization item as locked (unlock button, price, icon, half-faded thumbnail) or
 * unlocked (OK button, full thumbnail), depending on whether UnlockedState is active. When its
 * toggle turns on, it reports itself to a shared CustomizationUI found lazily in the scene, then
 * refreshes its buttons.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class CustomizationPrefabUnit : MonoBehaviour
{
    public Image ThumbnailImage;
    public GameObject UnlockedState;

    public GameObject OkButton;
    public GameObject UnlockButton;
    public Text UnlockPriceText;
    public Image UnlockIcon;
    public float UnlockPrice;

    public ECustomizationType CusType;

    private static CustomizationUI customizationUI;

    public int GetLevel()
    {
        // Cycles 0, 1, 2 by position among siblings; sibling index 4 gives level 1.
        return transform.GetSiblingIndex() % 3;
    }

    private static CustomizationUI GetCustUI
    {
        get
        {
            // The instance is shared by all units and searched for again only while it is null.
            if (customizationUI == null)
            {
                customizationUI = FindObjectOfType<CustomizationUI>();
            }
            return customizationUI;
        }
    }

    public void UpdateButtons()
    {
        if (!UnlockedState.activeSelf)
        {
            OkButton.Deactivate();
            UnlockButton.Activate();
            UnlockPriceText.SetText(KiloFormat(UnlockPrice));
            UnlockIcon.Activate();
            // A zero duration applies the alpha at once.
            ThumbnailImage.DOFade(0.5f, 0f);
        }
        else
        {
            OkButton.Activate();
            UnlockButton.Deactivate();
            UnlockPriceText.SetText(null);
            UnlockIcon.Deactivate();
            ThumbnailImage.DOFade(1f, 0f);
        }
    }
    public void OnToggle(bool isOn)
    {
        // Turning the toggle off does nothing.
        if (isOn)
        {
            GetCustUI.OnToggleCustomizationUnit(this);
            UpdateButtons();
        }
    }
    /// <summary>
    /// For example, 25000 gives "25K", 150000 gives "150K" and 12500000 gives "12.5M", while values
    /// below 10000 keep group separators, as in "9,999".
    /// </summary>
    public static string KiloFormat(float num)
    {
        if (num >= 100000000)
            return (num / 1000000f).ToString("#,0M");
        if (num >= 10000000)
            return (num / 1000000f).ToString("0.#") + "M";
        if (num >= 100000)
            return (num / 1000f).ToString("#,0K");
        if (num >= 10000)
            return (num / 1000f).ToString("0.#") + "K";
        return num.ToString("#,0");
    }
}
