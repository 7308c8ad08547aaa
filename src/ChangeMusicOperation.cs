/*
 * Crossfades the machine's root audio to a looped music clip when the operation completes or is
 * skipped, so a skip applies the music change at once.
 */
using UnityEngine;

public class ChangeMusicOperation : MachineOperation
{
    public ChangeMusicOperation(SimpleMachineFeature feature, AudioClip music, float durationSeconds)
    {
        Feature = feature;
        Skippable = true;
        Music = music;
        DurationSeconds = durationSeconds;
    }
    
    private AudioClip Music { get; set; }
    private float DurationSeconds { get; set; }
    private SimpleMachineFeature Feature { get; set; }

    protected override void OnSkippedOrCompleted()
    {
        Feature.Root.CrossfadeTo(SlotsAudioManager.Instance.Loop(Music), DurationSeconds);
    }
}
