namespace Engine
{
	/// <summary>
	/// A cell of the visible window: x is the reel, y the row from the top.
	/// </summary>
	public struct Point2
	{
		public int x;
		public int y;

		public Point2(int x, int y)
		{
			this.x = x;
			this.y = y;
		}

		public override string ToString()
		{
			return "(" + x + ", " + y + ")";
		}
	}
}
