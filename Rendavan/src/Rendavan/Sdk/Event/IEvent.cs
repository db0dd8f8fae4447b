namespace Rendavan.Sdk.Event
{
	/// <summary>
	/// The progress a process reports, in percent of its own work.
	/// </summary>
	public interface IEvent
	{
		int Progress
		{
			get;
		}
	}
}
