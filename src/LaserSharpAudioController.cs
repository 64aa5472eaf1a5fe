using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays the game's named sounds, each on the music or the sound layer; a layer switched off in the
/// options is muted. The low-pass filter muffles the music during the tutorial's slow motion.
/// </summary>
public class LaserSharpAudioController : MonoBehaviour
{
    public enum EAudioLayer
    {
        Music,
        Sound
    }

    [Serializable]
    public class AudioEvent
    {
        public string Name;
        public EAudioLayer Layer;
        public AudioSource Source;
    }

    public List<AudioEvent> AudioEvents = new List<AudioEvent>();
    public AudioLowPassFilter LowPassFilter;

    void Start()
    {
        UpdateAudioSettings();
    }

    public void TriggerAudio(string eventName)
    {
        AudioEvent audioEvent = AudioEvents.Find(x => x.Name == eventName);
        if (audioEvent != null)
        {
            audioEvent.Source.Play();
        }
    }

    /// <summary>
    /// Applies the saved layer switches: a muted layer plays nothing, and looping music starts or stops
    /// with its layer.
    /// </summary>
    public void UpdateAudioSettings()
    {
        foreach (AudioEvent audioEvent in AudioEvents)
        {
            bool on = PlayerDataManager.playerData.AudioLayerToggle[audioEvent.Layer];
            audioEvent.Source.mute = !on;
            if (audioEvent.Source.loop)
            {
                if (on && !audioEvent.Source.isPlaying)
                {
                    audioEvent.Source.Play();
                }
                else if (!on)
                {
                    audioEvent.Source.Stop();
                }
            }
        }
    }

    /// <summary>
    /// A cutoff of 0 removes the filter.
    /// </summary>
    public void ApplyLowFrequencyCutoff(float cutoff)
    {
        LowPassFilter.enabled = cutoff > 0;
        if (cutoff > 0)
        {
            LowPassFilter.cutoffFrequency = cutoff;
        }
    }
}
