using UnityEngine.EventSystems;

/// <summary>
/// Plays on press, before any click or drag sound.
/// </summary>
public class AudioOnPointerDown : AudioBase, IPointerDownHandler
{
    // Do this when the pointer is pressed on the gameobject
    public void OnPointerDown(PointerEventData eventData)
    {
        PlayAudio();
    }
}
