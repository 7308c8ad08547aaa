using UnityEngine;

public class LobbyWheelSymbol : MonoBehaviour {
    /// <summary>
    /// Set by LobbyWheel: the slice angle in radians and the slot index in WheelOrder.
    /// </summary>
    public float OffsetRadians { get; set; }
    public int Index { get; set; }

    public tk2dSprite Sprite;
    public tk2dTextMesh Text;

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}
}
