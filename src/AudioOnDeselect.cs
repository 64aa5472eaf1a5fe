using UnityEngine.EventSystems;

/// <summary>
/// Pairs with selection changes made through the EventSystem.
/// </summary>
public class AudioOnDeselect : AudioBase, IDeselectHandler
{
    // Do this when the selectable UI object is deselected
    public void OnDeselect(BaseEventData eventData)
    {
        PlayAudio();
    }
}
