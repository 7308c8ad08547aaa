/*
 * Empty subclass that inherits TransitionDialog's completion event unchanged.
 */
using Engine;
using UnityEngine;

public class TouchToBeginTransitionDialog : TransitionDialog
{
}
