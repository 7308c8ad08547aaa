// Stand-in for tk2dBaseSprite (2D Toolkit): the base of every sprite; keeps its collection, sprite name, colour, scale and sorting order; nothing is drawn.
using UnityEngine;

public abstract class tk2dBaseSprite : MonoBehaviour
{
	// A sprite is known by the name it was last set to. The collection answers for the names it
	// defines; a name it doesn't define (a blank collection defines none) is still kept here so the
	// screen shows it, and CurrentSprite is then a definition of that name that is not in the
	// collection. The collection never learns names from SetSprite, so GetSpriteIdByName answers
	// only for names really defined (0, or the default given, for any other).
	[SerializeField] tk2dSpriteCollectionData collection;
	[SerializeField] string _spriteName = "";
	[SerializeField] Color _color = Color.white;
	[SerializeField] Vector3 _scale = Vector3.one;
	[SerializeField] int _sortingOrder;
	tk2dSpriteDefinition undefinedSprite;

	public tk2dSpriteCollectionData Collection { get { return collection; } }
	public Color color { get { return _color; } set { _color = value; } }
	public Vector3 scale { get { return _scale; } set { _scale = value; } }
	public int SortingOrder { get { return _sortingOrder; } set { _sortingOrder = value; } }

	// The collection's definition of the current name; with no name set, sprite 0 as in tk2d.
	public tk2dSpriteDefinition CurrentSprite
	{
		get
		{
			string spriteName = _spriteName ?? "";
			tk2dSpriteDefinition[] definitions = collection != null ? collection.spriteDefinitions : null;
			int id = collection == null ? -1 : spriteName.Length == 0 ? 0 : collection.GetSpriteIdByName(spriteName, -1);
			if (definitions != null && id >= 0 && id < definitions.Length && definitions[id] != null)
			{
				return definitions[id];
			}
			if (undefinedSprite == null || undefinedSprite.name != spriteName)
			{
				undefinedSprite = new tk2dSpriteDefinition { name = spriteName };
			}
			return undefinedSprite;
		}
	}

	// Returns whether the collection defines the name, as tk2d does; the name is kept either way.
	public bool SetSprite(string spriteName)
	{
		_spriteName = spriteName ?? "";
		return collection != null && collection.GetSpriteIdByName(_spriteName, -1) != -1;
	}

	public bool SetSprite(tk2dSpriteCollectionData newCollection, string spriteName)
	{
		collection = newCollection;
		return SetSprite(spriteName);
	}

	// tk2d requires a MeshRenderer and a MeshFilter beside a sprite (the game reaches its material and UVs).
	void Awake()
	{
		if (GetComponent<MeshRenderer>() == null)
		{
			gameObject.AddComponent<MeshRenderer>();
		}
		if (GetComponent<MeshFilter>() == null)
		{
			gameObject.AddComponent<MeshFilter>();
		}
	}

	// Only changes how the sprite would be drawn: nothing to do here.
	public void MakePixelPerfect()
	{
	}
}
