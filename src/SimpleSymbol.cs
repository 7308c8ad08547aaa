using UnityEngine;

/// <summary>
/// One symbol shown on a simple reel: its sprite is the symbol's art.
/// </summary>
public class SimpleSymbol : MonoBehaviour
{
	private tk2dSprite Sprite;

	public Engine.Symbol Symbol { get; private set; }

	public void SetSymbol(Engine.Symbol symbol)
	{
		if (Sprite == null)
		{
			Sprite = GetComponent<tk2dSprite>();
		}
		if (Sprite == null)
		{
			Sprite = gameObject.AddComponent<tk2dSprite>();
		}

		Symbol = symbol;
		Sprite.SetSprite(symbol != null ? symbol.ArtAsset : string.Empty);
	}
}
