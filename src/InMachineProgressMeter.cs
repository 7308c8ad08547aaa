/*
 * Base for in-machine progress meters. Subclasses animate a step, completion and reset. Initialize
 * must run first to set the machine name and the resource key.
 */
using UnityEngine;

public abstract class InMachineProgressMeter : MonoBehaviour
{
	public const string MACHINE_PROGRESSION_RESOURCE_PREFIX = "BonusFragment";

	public float StepAnimationTime;
	public float CompletionAnimationTime;
	public float ResetAnimationTime;
	public bool UseAnteResource;
	public DooberEmitter DooberEmitter;

	protected string m_machineName;

	public string NamespacedResource { get; private set; }

	public abstract void IncrementIndicator();

	public abstract void Complete();

	public abstract void Reset();

	public virtual void Initialize(string machineName)
	{
		m_machineName = machineName;
		// For example, machine "Vegas" with UseAnteResource set gives BonusFragmentVegasAnte.
		NamespacedResource = MACHINE_PROGRESSION_RESOURCE_PREFIX + machineName + (UseAnteResource ? "Ante" : string.Empty);
	}
}
