using UnityEngine.EventSystems;

/// <summary>
/// Fires on the dragged object itself when the drag finishes.
/// </summary>
public class AudioOnEndDrag : AudioBase, IEndDragHandler
{
    // Do this when the drag ends
    public void OnEndDrag(PointerEventData eventData)
    {
        PlayAudio();
    }
}
