/// <summary>
/// Names five modal modes: Off, Blocked, Dialog, UI and Machine.
/// </summary>
public enum ModalMode
{
	Off,
	Blocked,
	Dialog,
	UI,
	Machine
}
