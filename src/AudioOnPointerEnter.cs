/*
 * Calls the inherited PlayAudio when the pointer enters this object.
 */
using UnityEngine.EventSystems;

public class AudioOnPointerEnter : AudioBase, IPointerEnterHandler
{
    public void OnPointerEnter(PointerEventData eventData)
    {
        PlayAudio();
    }
}
