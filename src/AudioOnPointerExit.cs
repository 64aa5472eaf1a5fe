/*
 * Calls the inherited PlayAudio when the pointer leaves this object.
 */
using UnityEngine.EventSystems;

public class AudioOnPointerExit : AudioBase, IPointerExitHandler
{
    public void OnPointerExit(PointerEventData eventData)
    {
        PlayAudio();
    }
}
