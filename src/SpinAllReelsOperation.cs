/*
 * Starts every reel spinning, either at full speed at once or ramped up in 0.05-second steps over
 * the acceleration time. Completing or skipping sets any reel that is not already at full speed to
 * it.
 */
using System.Collections;
using UnityEngine;

public class SpinAllReelsOperation : MachineViewOperation
{
    private const float ACCELERATION_STEP = 0.05f;

    public SpinAllReelsOperation(SimpleMachineView view, float speed = 2f, float accelerationSeconds = 0.5f) : base(view)
    {
        Speed = speed;
        AccelerationSeconds = accelerationSeconds;
        Skippable = true;
        // An acceleration time of one step or less is treated as none.
        if (AccelerationSeconds <= ACCELERATION_STEP)
        {
            AccelerationSeconds = 0f;
        }
    }

    public float Speed { get; set; }
    public float AccelerationSeconds { get; set; }
    public bool DisableSound { get; set; }
    
    protected override IEnumerator Process()
    {
        if (!DisableSound)
        {
            View.Root.Sound.Play(Sound.ReelSpin, false);
        }
        if (AccelerationSeconds == 0f)
        {
            foreach (SimpleReelView reel in View.Reels)
            {
                reel.Spin(Speed);
            }
        }
        else
        {
            // For example, 0.5 s gives 10 steps at 10%, 20%, and so on up to 100% of Speed, 0.05 s
            // apart.
            float accelerateTimes = AccelerationSeconds / ACCELERATION_STEP;
            for (int i = 0; i < accelerateTimes; i++)
            {
                foreach (SimpleReelView reel in View.Reels)
                {
                    reel.Spin(Speed * ((i + 1f) / accelerateTimes));
                }
                yield return new WaitForSeconds(ACCELERATION_STEP);
            }
        }
    }

    protected override void OnSkippedOrCompleted()
    {
        foreach (SimpleReelView reel in View.Reels)
        {
            if (reel.VelocityY != Speed)
            {
                reel.Spin(Speed);
            }
        }
    }
}
