using System.Collections.Generic;

namespace Engine
{
	/// <summary>
	/// One reel's rows, top first: true where a payline or win covers the row.
	/// </summary>
	public class ReelMask : List<bool>
	{
	}
}
