namespace Engine
{
	/// <summary>
	/// The kinds of hype moment a spin can be presented with; the lower-case name is part of the VFX asset names.
	/// </summary>
	public enum HypeType
	{
		RespinSingle,
		RespinAll,
		SuperSpin,
		SlowTease
	}
}
