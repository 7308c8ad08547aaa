using System.Collections.Generic;
using Engine;

/// <summary>
/// The view of a progressive bonus: told what the player's picks reveal and what the other tiles held.
/// </summary>
public interface IProgressiveBonusView : IBonusView
{
	void InitWinnings(Queue<Resource> winnings, Queue<Resource> resultOrder);
}
