using UnityEngine.EventSystems;

/// <summary>
/// Fires on navigation axis input while this object is selected.
/// </summary>
public class AudioOnMove : AudioBase, IMoveHandler
{
    // Do this when receiving the move event
    public void OnMove(AxisEventData eventData)
    {
        PlayAudio();
    }
}
