namespace Rendavan.Sdk.Event
{
	/// <summary>
	/// Progress of the search in a repository. It is not a CommonProcessEvent, so that
	/// Task.Progress hands it to the GUI as the searching event.
	/// </summary>
	public class SearchLocalProcessEvent : IEvent
	{
		private int progress;
		private string processName;
		private string groupProcessName;
		public int indexRep;
		public int totalReps;
		private string currentLocalRepository;
		private string currentSearchingFolder;

		public int Progress
		{
			get { return progress; }
			set { progress = value; }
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

		public string CurrentLocalRepository
		{
			get { return currentLocalRepository; }
			set { currentLocalRepository = value; }
		}

		public string CurrentSearchingFolder
		{
			get { return currentSearchingFolder; }
			set { currentSearchingFolder = value; }
		}

		/// <summary>
		/// The repository being searched, as the GUI shows it; when several repositories are
		/// searched, followed by its number, for example "\\server\repo (2/3)".
		/// </summary>
		public string DisplayText
		{
			get
			{
				if (totalReps > 1)
					return currentLocalRepository + " (" + indexRep + "/" + totalReps + ")";
				return currentLocalRepository;
			}
		}
	}
}
