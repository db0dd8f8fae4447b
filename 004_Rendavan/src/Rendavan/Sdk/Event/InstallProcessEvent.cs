namespace Rendavan.Sdk.Event
{
	/// <summary>
	/// Progress of the install process: the update being installed and how many are done.
	/// </summary>
	public class InstallProcessEvent : IEvent
	{
		private string currentDescriptionInstalling;
		private int currentUpdateInstalled;
		private int totalUpdatesToInstall;
		private string processName;
		private string groupProcessName;
		private int progress;

		public string CurrentDescriptionInstalling
		{
			get { return currentDescriptionInstalling; }
			set { currentDescriptionInstalling = value; }
		}

		public int CurrentUpdateInstalled
		{
			get { return currentUpdateInstalled; }
			set { currentUpdateInstalled = value; }
		}

		public int TotalUpdatesToInstall
		{
			get { return totalUpdatesToInstall; }
			set { totalUpdatesToInstall = value; }
		}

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
