namespace Rendavan.Sdk.Event
{
	/// <summary>
	/// Progress of a process that reports only its names and percent.
	/// </summary>
	public class CommonProcessEvent : IEvent
	{
		private string processName;
		private string groupProcessName;
		private int progress;

		public string ProcessName
		{
			get { return processName; }
			set { processName = value; }
		}

		public string GroupProcessName
		{
			get { return groupProcessName; }
			set { groupProcessName = value; }
		}

		public int Progress
		{
			get { return progress; }
			set { progress = value; }
		}
	}
}
