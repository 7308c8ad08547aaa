/// <summary>
/// The gift inbox's free daily gift from Rocket, the game's mascot, shown above the friends' gifts.
/// </summary>
public class RocketGiftCell : FBGiftCell
{
	public const string GifterName = "Rocket";
	public const string GifterSprite = "rocket";

	public override void Populate(FBRequest request, FBUser friend)
	{
		base.Populate(request, friend);

		if (Name != null)
		{
			Name.text = GifterName;
		}
		if (Image != null)
		{
			Image.SetSprite(GifterSprite);
		}
	}
}
