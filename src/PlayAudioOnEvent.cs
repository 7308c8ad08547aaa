/*
 * Maps event names to audio clips, and when OnEvent is called with a name, plays the matching clip
 * through the shared audio manager at this component's volume.
 */
using System;
using System.Linq;
using UnityEngine;
using System.Collections.Generic;

public class PlayAudioOnEvent : MonoBehaviour
{
    [SerializeField]
    public List<AudioEvent> Events;

    public float Volume = 1.0f;

    // Use this for initialization
    void Start()
    {
    }

    public void OnEvent(string EventName)
    {
        // The first entry with exactly that name is used; an unknown name plays nothing.
        var audioEvent = Events.FirstOrDefault(e => e.Name == EventName);
        if (audioEvent != null)
        {
            // Play the audio clip
            SlotsAudioManager.Instance.Play(audioEvent.Audio, Volume);
        }
    }
}

[Serializable]
public class AudioEvent
{
    public string Name;
    public AudioClip Audio;
}
