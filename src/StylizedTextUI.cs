/*
 * Shows short animated banners, such as combo and multi-slash rewards. TriggerText scales and
 * rotates the text in, keeps it up for the length of the animator's current state, then hides it
 * and resets the transform, with a flag that blocks overlapping banners. The reward methods
 * schedule banners through TriggerTextAfterDelay. A pending combo banner keeps sub-slash banners
 * from being scheduled until it is shown or dropped.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class StylizedTextUI : MonoBehaviour
{
    public Animator TextAnimator;
    public RectTransform Text;

    [Range(0.0f, 2f)]
    public float ScaleInTime = 0.2f;
    [Range(0.0f, 2f)]
    public float RotationTime = 0.2f;
    public bool rewardTextEnabled = true;
    /// <summary>
    /// True from the start of a banner until its hide callback runs.
    /// </summary>
    private bool isPlaying;

    /// <summary>
    /// Set when a combo banner is scheduled and cleared by TriggerText, so sub-slash rewards are
    /// ignored in the meantime.
    /// </summary>
    private bool rewardSlashComboInProgress = false;

    public void TriggerText(string textToShow)
    {
        // A call made while a banner is showing is dropped, not queued, and no combo banner is
        // pending after it.
        if (isPlaying)
        {
            rewardSlashComboInProgress = false;
            return;
        }

        isPlaying = true;

        // Sets the starting pose instantly, with zero scale and a 40-degree tilt, so the tweens
        // below animate from it.
        Text.DOScale(Vector3.zero, 0f);
        Text.DORotate(new Vector3(0, 0, 40), 0f);

        var label = Text.gameObject.GetComponent<Text>();
        var panel = GetComponent<UIPanel>();
        // Fade time is forced to 0 so the panel appears at once and only the scale and rotation
        // animate.
        panel.FadeInTime = 0f;

        label.SetText(textToShow);
        Text.DOScale(Vector3.one, ScaleInTime);
        Text.DORotate(Vector3.zero, RotationTime);
        panel.ActivatePanel();

        // The display time is the length of layer 0's current state at the moment the banner
        // starts.
        AnimatorStateInfo animatorState = TextAnimator.GetCurrentAnimatorStateInfo(0);
        float currentAnimationLength = animatorState.length;
        MainLoop.Instance.AudioController.TriggerAudio("OnTextAppear");

        DOTween.Sequence().AppendInterval(currentAnimationLength).AppendCallback(() =>
        {
            MainLoop.Instance.AudioController.TriggerAudio("slash");
            panel.DeactivatePanel();
            Text.DOScale(Vector3.zero, 0f);
            Text.DORotate(new Vector3(0, 0, 40), 0f);
            isPlaying = false;
        });

        rewardSlashComboInProgress = false;
    }

    public void TriggerTextAfterDelay(string textToShow, float delay)
    {
        // DOTween kills by id across all objects, so only the latest pending delayed banner fires.
        // A sub-slash banner replaces a pending combo banner, and the other way round.
        DOTween.Kill("TriggerTextAfterDelay");
        DOTween.Sequence().AppendInterval(delay).AppendCallback(() =>
        {
            TriggerText(textToShow);
        }).SetId("TriggerTextAfterDelay");
    }

    public void RewardSlashCombo(int comboCount)
    {
        if (rewardTextEnabled)
        {
            rewardSlashComboInProgress = true;
            // For example, comboCount 5 gives 5 followed by the localized suffix, shown after one
            // second.
            TriggerTextAfterDelay(comboCount + LocalizedText.GetLocalizedText("x COMBO"), 1f);
        }
    }

    public void RewardSubSlashes(int currentSliceCounter)
    {
        // Only counts above 6 earn a banner: 7 to 16 map to rising tiers, and 17 or more share the
        // default text.
        if (rewardTextEnabled && !rewardSlashComboInProgress && currentSliceCounter > 6)
        {
            string str = null;
            switch (currentSliceCounter)
            {
                case 7:
                    str = LocalizedText.GetLocalizedText("SLASHY");
                    break;

                case 8:
                    str = LocalizedText.GetLocalizedText("SUPER SLASH!");
                    break;

                case 9:
                    str = LocalizedText.GetLocalizedText("HYPER SLASH!");
                    break;

                case 10:
                    str = LocalizedText.GetLocalizedText("MEGA SLASH!");
                    break;

                case 11:
                    str = LocalizedText.GetLocalizedText("GIGA SLASH!");
                    break;

                case 12:
                    str = LocalizedText.GetLocalizedText("TERA SLASH!");
                    break;

                case 13:
                    str = LocalizedText.GetLocalizedText("PETA SLASH!");
                    break;

                case 14:
                    str = LocalizedText.GetLocalizedText("EXA SLASH!");
                    break;

                case 15:
                    str = LocalizedText.GetLocalizedText("ZETTA SLASH!");
                    break;

                case 16:
                    str = LocalizedText.GetLocalizedText("YOTTA SLASH!");
                    break;

                default:
                    str = LocalizedText.GetLocalizedText("EPIC SLASH!");
                    break;
            }

            if (str != null)
            {
                // The banner is routed through the instance held by MainLoop, which is not
                // necessarily this one.
                MainLoop.Instance.StylizedText.TriggerTextAfterDelay(str, 1f);
            }
        }
    }
}
