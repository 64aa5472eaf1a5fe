using UnityEngine.EventSystems;

/// <summary>
/// Plays only when press and release land on the same object.
/// </summary>
public class AudioOnPointerClick : AudioBase, IPointerClickHandler
{
    // Do this when the pointer clicks (mouse down and up) on the gameobject
    public void OnPointerClick(PointerEventData eventData)
    {
        PlayAudio();
    }
}
