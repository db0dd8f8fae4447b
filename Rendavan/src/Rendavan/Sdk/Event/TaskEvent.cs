namespace Rendavan.Sdk.Event
{
	/// <summary>
	/// Progress of a whole task in percent, with the event of its running process.
	/// </summary>
	public class TaskEvent
	{
		private int progress;
		private ProcessEvent processEvent;

		public int Progress
		{
			get { return progress; }
			set { progress = value; }
		}

		public ProcessEvent Event
		{
			get { return processEvent; }
			set { processEvent = value; }
		}
	}
}
