using UnityEngine;

/// <summary>
/// Base of the UI sound components: each plays AudioName through the game's audio controller on its
/// event.
/// </summary>
public class AudioBase : MonoBehaviour
{
    public string AudioName;

    public void PlayAudio()
    {
        MainLoop.Instance.AudioController.TriggerAudio(AudioName);
    }
}
