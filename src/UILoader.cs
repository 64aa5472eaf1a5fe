using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The loading spinner shown over the menus while a service answers. The scene keeps its object active
/// at load so Instance is set; the panel then hides itself until StartLoader.
/// </summary>
public class UILoader : UIPanel
{
    public static UILoader Instance { get; private set; }

    public Text Message;

    void Awake()
    {
        Instance = this;
    }

    public void StartLoader(string message)
    {
        Message.SetText(message);
        ActivatePanel();
    }

    /// <summary>
    /// With immediately set, the spinner goes without its hide animation.
    /// </summary>
    public void StopLoader(bool immediately)
    {
        DeactivatePanel();
        if (immediately)
        {
            DG.Tweening.DOTween.Kill(this, true);
        }
    }
}
