/// <summary>
/// Holds two integers as mutable public fields.
/// </summary>
internal struct IntPair
{

	public int First;

	public int Second;
}
