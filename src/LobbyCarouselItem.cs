/// <summary>
/// One banner of the lobby carousel, as the bundle config lists it.
/// </summary>
public class LobbyCarouselItem
{
	public LobbyCarouselItem()
	{
		CarouselPrefab = string.Empty;
		Experiment = string.Empty;
		Variant = -1;
		CarouselType = CarouselType.Generic;
		MachineName = string.Empty;
		FriendlyName = string.Empty;
		CarouselImage = string.Empty;
	}

	/// <summary>Prefab under Resources/CarouselPrefabs.</summary>
	public string CarouselPrefab { get; set; }

	/// <summary>Experiment that shows the banner; empty for every player.</summary>
	public string Experiment { get; set; }

	/// <summary>Variant of the experiment that shows the banner; -1 for any variant but 0.</summary>
	public int Variant { get; set; }

	public CarouselType CarouselType { get; set; }

	/// <summary>Machine a Machine banner opens.</summary>
	public string MachineName { get; set; }
	public string FriendlyName { get; set; }

	/// <summary>URL of an image that replaces the banner's art.</summary>
	public string CarouselImage { get; set; }
}
