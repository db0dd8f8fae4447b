namespace Rendavan.Sdk.Event
{
	/// <summary>
	/// Progress of the install process: the update being installed and how many are done.
	/// </summary>
	public class InstallProcessEvent : CommonProcessEvent
	{
		private string currentDescriptionInstalling;
		private int currentUpdateInstalled;
		private int totalUpdatesToInstall;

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
	}
}
