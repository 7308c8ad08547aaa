// Stand-in for UnityEngine.Behaviour (Unity engine): a component that can be enabled; toggling it on an active
// object calls OnEnable/OnDisable. Also keeps the lifecycle state PlayerLoop drives.
using System;

namespace UnityEngine
{
	public class Behaviour : Component
	{
		internal bool isEnabled = true;
		internal bool held;          // created inside a build: Awake/OnEnable wait for EndBuild
		internal bool awoken;        // Awake has run
		internal bool enabledState;  // OnEnable has run and OnDisable not since
		internal bool started;       // Start has run
		internal ScriptMethods methods;
		internal Action update, lateUpdate, fixedUpdate;

		public bool enabled
		{
			get { return isEnabled; }
			set
			{
				if (isEnabled != value)
				{
					isEnabled = value;
					PlayerLoop.EnabledChanged(this);
				}
			}
		}
	}
}
