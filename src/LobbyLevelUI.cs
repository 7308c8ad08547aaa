/*
 * Stores experience and shows only the derived level number in a text mesh, committing it on each
 * set.
 */
using Engine;
using UnityEngine;

public class LobbyLevelUI : MonoBehaviour
{
	public tk2dTextMesh Numbers;

	private double exp;

	public double Exp
	{
		get { return exp; }
		set
		{
			exp = value;
			LevelWithPercentage level = GameConfig.Instance.CalculateLevelForExp(value);
			Numbers.text = level.Level.LevelNum.ToString();
			Numbers.Commit();
		}
	}
}
