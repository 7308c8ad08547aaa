namespace Engine
{
	/// <summary>
	/// One lobby page: CellsOnX columns by CellsOnY rows of machine names, row by row.
	/// A machine filling a 2x2 square is a big card, one filling a column a half (tall) card.
	/// </summary>
	public class LobbyLayoutConfig
	{
		public const int CellsOnX = 4;
		public const int CellsOnY = 2;
		public const int CellCount = CellsOnX * CellsOnY;

		private const string ComingSoon = "ComingSoon";

		public LobbyLayoutConfig()
		{
			MachineName = new string[0];
		}

		public int PageIndex { get; set; }
		public string[] MachineName { get; set; }

		public string GetMachine(int x, int y)
		{
			if (x < 0 || x >= CellsOnX || y < 0 || y >= CellsOnY || MachineName == null)
			{
				return null;
			}

			int index = x + y * CellsOnX;
			return index < MachineName.Length ? MachineName[index] : null;
		}

		public CardSize GetSizeForColumn(int x)
		{
			string top = GetMachine(x, 0);
			string right = GetMachine(x + 1, 0);
			string bottom = GetMachine(x, 1);

			if (string.IsNullOrEmpty(top))
			{
				return CardSize.Hidden;
			}
			if (top == right && top == bottom)
			{
				return CardSize.Big;
			}
			if (top == bottom && top != ComingSoon)
			{
				return CardSize.Half;
			}
			return CardSize.Single;
		}
	}
}
