using UnityEngine.EventSystems;

/// <summary>
/// Also fires when selection is set from code through the EventSystem.
/// </summary>
public class AudioOnSelect : AudioBase, ISelectHandler
{
    // Do this when the selectable UI object is selected
    public void OnSelect(BaseEventData eventData)
    {
        PlayAudio();
    }
}
