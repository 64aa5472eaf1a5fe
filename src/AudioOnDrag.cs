using UnityEngine.EventSystems;

/// <summary>
/// Drag events arrive on each pointer move, so this can play many times per drag.
/// </summary>
public class AudioOnDrag : AudioBase, IDragHandler
{
    // Do this during the drag event
    public void OnDrag(PointerEventData eventData)
    {
        PlayAudio();
    }
}
