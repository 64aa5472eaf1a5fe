/*
 * Calls the inherited PlayAudio when a drag on this object begins.
 */
using UnityEngine.EventSystems;

public class AudioOnBeginDrag : AudioBase, IBeginDragHandler
{
    public void OnBeginDrag(PointerEventData eventData)
    {
        PlayAudio();
    }
}
