// Stand-in for tk2dTextMesh (2D Toolkit): keeps its text, font, colours, scale and layout settings; nothing is drawn.
using System;
using UnityEngine;

public class tk2dTextMesh : MonoBehaviour
{
	[SerializeField] string _text = "";
	[SerializeField] tk2dFontData _font;
	[SerializeField] Color _color = Color.white;
	[SerializeField] Color _color2 = Color.white;
	[SerializeField] bool _useGradient;
	[SerializeField] Vector3 _scale = Vector3.one;
	[SerializeField] int _maxChars = 16;
	[SerializeField] float _lineSpacing;
	[SerializeField] TextAnchor _anchor = TextAnchor.LowerLeft;

	public string text { get { return _text; } set { _text = value; } }
	public tk2dFontData font { get { return _font; } set { _font = value; } }
	public Color color { get { return _color; } set { _color = value; } }
	public Color color2 { get { return _color2; } set { _color2 = value; } }
	public bool useGradient { get { return _useGradient; } set { _useGradient = value; } }
	public Vector3 scale { get { return _scale; } set { _scale = value; } }
	public int maxChars { get { return _maxChars; } set { _maxChars = value; } }
	public float LineSpacing { get { return _lineSpacing; } set { _lineSpacing = value; } }
	public TextAnchor anchor { get { return _anchor; } set { _anchor = value; } }

	// tk2d requires a MeshRenderer and a MeshFilter beside a text mesh (the game reaches its material).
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

	// Rebuilds the mesh in tk2d: nothing to build here.
	public void Commit()
	{
	}

	// No font metrics here: each character counts one unit wide and each line one unit high (plus
	// the line spacing), times the scale; the box is placed by the anchor, with the origin at the anchor.
	public Bounds GetEstimatedMeshBoundsForString(string str)
	{
		string[] lines = (str ?? "").Split('\n');
		int longest = 0;
		foreach (string line in lines)
		{
			longest = Math.Max(longest, line.Length);
		}
		float width = longest * _scale.x;
		float height = (lines.Length + (lines.Length - 1) * _lineSpacing) * _scale.y;
		string anchorName = _anchor.ToString();
		float left = anchorName.EndsWith("Left") ? 0f : anchorName.EndsWith("Right") ? -width : -width * 0.5f;
		float bottom = anchorName.StartsWith("Lower") ? 0f : anchorName.StartsWith("Upper") ? -height : -height * 0.5f;
		return new Bounds(new Vector3(left + width * 0.5f, bottom + height * 0.5f, 0f), new Vector3(width, height, 0f));
	}
}
