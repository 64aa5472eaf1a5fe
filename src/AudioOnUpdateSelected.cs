using UnityEngine.EventSystems;

/// <summary>
/// Runs every frame while selected, so this plays every frame.
/// </summary>
public class AudioOnUpdateSelected : AudioBase, IUpdateSelectedHandler
{
    // Do this every Update while selected
    public void OnUpdateSelected(BaseEventData eventData)
    {
        PlayAudio();
    }
}
