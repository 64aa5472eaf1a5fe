using UnityEngine.EventSystems;

/// <summary>
/// The EventSystem sends this only to objects that also received a pointer-down.
/// </summary>
public class AudioOnPointerUp : AudioBase, IPointerUpHandler
{
    // Do this when the pointer is released on the gameobject
    public void OnPointerUp(PointerEventData eventData)
    {
        PlayAudio();
    }
}
