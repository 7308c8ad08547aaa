/// <summary>
/// Holds a wheel slice's size, label and text color; GetText returns the label unchanged.
/// </summary>
public class SpinningWheelSlice
{
	public float SliceSize = 1f;
	public string Text = string.Empty;
	public string TextColor = "255:255:255:255";

	public string GetText()
	{
		return Text;
	}
}
