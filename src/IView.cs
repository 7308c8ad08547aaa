/// <summary>
/// A screen's view, driven by the states of its screen state machine.
/// </summary>
public interface IView
{
}
