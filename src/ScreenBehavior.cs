using System;
using UnityEngine;
using System.Xml.XPath;
using System.Linq;
using Parse;
using Holoville.HOTween;

// Attach this script as a parent to any game object on the
// screen. Specify the screen type on the inspector.
public class ScreenBehavior : MonoBehaviour
{   
    // The state machine container for each screen
    protected ScreenStateMachine StateMachine;

    // Identifies the type of screen being managed
    public string ScreenType;

    public ScreenBehavior()
	{
	}

    public ScreenStateMachine GetStateMachine() { return StateMachine; }

    /// <summary>
    /// Lasts delay plus 0.4 seconds: three 0.1 s jumps, then a 0.1 s return.
    /// </summary>
    public void Shake(float delay)
    {
        Sequence sequence = new Sequence();
        sequence.AppendInterval(delay);

        // Captured once, so offsets don't accumulate and the final tween returns exactly here.
        Vector3 startingPos = transform.position;

        // Add shaking
        for (int i = 0; i < 3; i++)
        {
            // Offsets stay within 10 units in x and y; z is zeroed to keep depth.
            var randPoint = UnityEngine.Random.insideUnitSphere;
            randPoint.z = 0;
            randPoint.x *= 10;
            randPoint.y *= 10;

            sequence.Append(HOTween.To(transform, 0.1f,
                new TweenParms().Prop("position", startingPos + randPoint)));
        }

        // Now go back to original position
        sequence.Append(HOTween.To(transform, 0.1f,
            new TweenParms().Prop("position", startingPos)));

        sequence.Play();
    }
}
