/// <summary>
/// A plain struct with two public integer fields and no methods.
/// </summary>
internal struct SecureHelper
{
	public int GET_POINT;

	public int GET_ITEM_RECT;
}
