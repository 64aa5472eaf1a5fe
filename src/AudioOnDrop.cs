using UnityEngine.EventSystems;

/// <summary>
/// Fires on the object under the pointer at release, not on the dragged one.
/// </summary>
public class AudioOnDrop : AudioBase, IDropHandler
{
    // Do this when the event data is dropped on the gameobject
    public void OnDrop(PointerEventData eventData)
    {
        PlayAudio();
    }
}
