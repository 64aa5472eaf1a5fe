using UnityEngine.EventSystems;

/// <summary>
/// Needs this object to be the EventSystem's current selection.
/// </summary>
public class AudioOnCancel : AudioBase, ICancelHandler
{
    // Do this when the cancel event is sent
    public void OnCancel(BaseEventData eventData)
    {
        PlayAudio();
    }
}
