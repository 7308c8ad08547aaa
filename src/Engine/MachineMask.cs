using System.Collections.Generic;

namespace Engine
{
	/// <summary>
	/// The visible window as one ReelMask per reel.
	/// </summary>
	public class MachineMask : List<ReelMask>
	{
	}
}
