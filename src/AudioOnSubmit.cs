using UnityEngine.EventSystems;

/// <summary>
/// Needs this object to be selected when the submit input arrives.
/// </summary>
public class AudioOnSubmit : AudioBase, ISubmitHandler
{
    // Do this when the submit event is sent
    public void OnSubmit(BaseEventData eventData)
    {
        PlayAudio();
    }
}
