using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// A screen, or a part of one, that shows and hides itself. ActivatePanel turns it on and plays
/// ShowAnimation; DeactivatePanel plays HideAnimation, then turns it off when
/// DisableGameObjectOnDeactivation is set. The scene wires OnActivation to the panel's own setup.
/// </summary>
public class UIPanel : MonoBehaviour
{
    public bool isActiveOnStart = true;
    public float FadeInTime = 0.3f;
    public float FadeOutTime = 0.3f;
    public bool DisableGameObjectOnDeactivation = true;

    public UnityEvent OnActivation = new UnityEvent();

    public bool IsPanelActive { get; private set; }

    private bool activating;
    /// <summary>
    /// Set by the first ActivatePanel or DeactivatePanel, so Start leaves a panel that was already shown
    /// or hidden as it is.
    /// </summary>
    private bool shownOrHidden;

    void Start()
    {
        if (shownOrHidden)
            return;

        if (isActiveOnStart)
        {
            ActivatePanel();
        }
        else
        {
            DeactivatePanel();
            // Hidden at once: the hide animation is completed before it plays.
            DOTween.Kill(this, true);
        }
    }

    public bool IsActivating()
    {
        return activating;
    }

    public void ActivatePanel()
    {
        shownOrHidden = true;
        IsPanelActive = true;
        activating = true;
        gameObject.SetActive(true);
        DOTween.Kill(this);
        ShowAnimation().SetId(this).OnComplete(() => activating = false);
        OnActivation.Invoke();
    }

    public void DeactivatePanel()
    {
        shownOrHidden = true;
        IsPanelActive = false;
        activating = false;
        DOTween.Kill(this);
        HideAnimation().SetId(this).OnComplete(() =>
        {
            // A panel shown again while it was hiding stays on.
            if (!IsPanelActive && DisableGameObjectOnDeactivation)
            {
                gameObject.SetActive(false);
            }
        });
    }

    public virtual Tweener ShowAnimation()
    {
        return Group().DOFade(1f, FadeInTime);
    }

    public virtual Tweener HideAnimation()
    {
        return Group().DOFade(0f, FadeOutTime);
    }

    private CanvasGroup Group()
    {
        CanvasGroup group = GetComponent<CanvasGroup>();
        return group ? group : gameObject.AddComponent<CanvasGroup>();
    }
}
