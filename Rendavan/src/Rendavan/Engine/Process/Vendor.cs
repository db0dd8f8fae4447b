namespace Rendavan.Engine.Process
{
	/// <summary>
	/// The system vendor as the Environment Manager names it; anything else is INVALID.
	/// </summary>
	public enum Vendor
	{
		INVALID,
		EVRITRA,
		THINK
	}
}
