using System.Collections.Generic;
using Engine;

/// <summary>
/// The view of a pick-a-box bonus: told the prizes of the player's picks and of the boxes left shut.
/// </summary>
public interface IPickRandomBonusView : IBonusView
{
	void InitWinnings(Queue<Resource> wins, Queue<Resource> resultOrder);
}
