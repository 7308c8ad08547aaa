// Stand-in for tk2dSpriteAnimation (2D Toolkit): an animation library asset: its clips. A blank one has none.
public class tk2dSpriteAnimation : UnityEngine.Object
{
	public tk2dSpriteAnimationClip[] clips = new tk2dSpriteAnimationClip[0];
}
