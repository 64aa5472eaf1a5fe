using UnityEngine.EventSystems;

/// <summary>
/// Each scroll event plays, so one wheel spin can play repeatedly.
/// </summary>
public class AudioOnScroll : AudioBase, IScrollHandler
{
    // Do this when the mouse scroller event occurs
    public void OnScroll(PointerEventData eventData)
    {
        PlayAudio();
    }
}
