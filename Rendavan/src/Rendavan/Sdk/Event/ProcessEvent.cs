/*
 * Carries the running process's name, group name and percent to the GUI, with one slot for each
 * event kind. Setting a slot does not clear the others, so readers must test each slot for null.
 */
namespace Rendavan.Sdk.Event
{
	/// <summary>
	/// The event of the running process, with the one member of its kind set.
	/// </summary>
	public class ProcessEvent
	{
		/// <summary>
		/// DownloadProcessEvent and InstallProcessEvent are also CommonProcessEvents, but typed
		/// slots expose their byte and count members without a cast.
		/// </summary>
		private DownloadProcessEvent downloadEvent;
		private InstallProcessEvent installEvent;
		private CommonProcessEvent commonEvent;
		/// <summary>
		/// This needs its own slot because SearchLocalProcessEvent implements IEvent without
		/// deriving from CommonProcessEvent, so commonEvent cannot hold it.
		/// </summary>
		private SearchLocalProcessEvent searchingEvent;
		private string groupProcessName;
		private string processName;
		/// <summary>
		/// This is the percent of this process's own work, separate from TaskEvent.Progress for the
		/// whole task.
		/// </summary>
		private int progress;

		public DownloadProcessEvent DownloadEvent
		{
			get { return downloadEvent; }
			set { downloadEvent = value; }
		}

		public InstallProcessEvent InstallEvent
		{
			get { return installEvent; }
			set { installEvent = value; }
		}

		public CommonProcessEvent CommonEvent
		{
			get { return commonEvent; }
			set { commonEvent = value; }
		}

		public SearchLocalProcessEvent SearchingEvent
		{
			get { return searchingEvent; }
			set { searchingEvent = value; }
		}

		public string GroupProcessName
		{
			get { return groupProcessName; }
			set { groupProcessName = value; }
		}

		public string ProcessName
		{
			get { return processName; }
			set { processName = value; }
		}

		public int Progress
		{
			get { return progress; }
			set { progress = value; }
		}
	}
}
