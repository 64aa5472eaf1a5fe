/*
 * Slides a panel by tweening its rect's horizontal pivot over FadeOutTime: hiding moves the pivot
 * to 0, and showing plays a haptic and an audio cue, then moves it to 1.
 */
using UnityEngine;
using DG.Tweening;
using MoreMountains.NiceVibrations;

public class SlideInOutUI : UIPanel
{
	public override Tweener HideAnimation()
	{
		RectTransform rectTransform = GetComponent<RectTransform>();
        // On the nine-by-sixteen aspect ratio, the width is fixed at 650 before sliding, and the
        // height is kept.
        if(Utilities.GetAspectRatio()==Utilities.ASPECT_RATIO.NINESIXTEEN)
        {
            rectTransform.sizeDelta = new Vector2(650, rectTransform.sizeDelta.y);
        }
		return rectTransform.DOPivotX(0f, FadeOutTime);
	}
	
	public override Tweener ShowAnimation()
	{
        
		MMVibrationManager.Haptic(HapticTypes.Selection);
		RectTransform rectTransform = GetComponent<RectTransform>();
		MainLoop.Instance.AudioController.TriggerAudio("nav_transition");

        if (Utilities.GetAspectRatio() == Utilities.ASPECT_RATIO.NINESIXTEEN)
        {
            rectTransform.sizeDelta = new Vector2(650, rectTransform.sizeDelta.y);
        }
        return rectTransform.DOPivotX(1f, FadeOutTime);
	}
}
