using System;
using System.Collections;
using System.Diagnostics;

using Rendavan.Sdk.Event;
using Rendavan.Sdk;
using Rendavan.Beans;


namespace Rendavan.Engine.Process
{
	/// <summary>
	/// Final step that reduces the requested updates to one per package name and stores them as the
	/// response.
	/// </summary>
	public class CleanUpProcess : AbstractProcess
	{
		#region Constants
		private const string PROCESS_NAME = "CleanUpProcess"; /* Name of process  */
		private string GROUPPROCESSNAME = "HelpCenterGroup"; /* Name of group to display  */
		#endregion
		public CleanUpProcess()
		{
		}

		/// <summary>
		/// Progress
		/// </summary>
		public override IEvent progress
		{
			get
			{
				CommonProcessEvent processEvent = new CommonProcessEvent();
				processEvent.ProcessName = processName;
				processEvent.GroupProcessName = GROUPPROCESSNAME;
				return processEvent;
			}
		}

		#region IProcess implementation
		/// <summary>
		/// It returns client process name. 
		/// e.g. FileDownloaderProcess.
		/// </summary>
		public override string processName
		{
			get
			{
				return PROCESS_NAME;
			}
		}

		/// <summary>
		/// It returns group process name. 
		/// e.g. DownloaderGroup
		/// </summary>
		public override string GroupProcessName
		{
			get
			{
				return GROUPPROCESSNAME;
			}
		}

		/// <summary>
		/// Implement the PreProcess function of IProcess, clean up process has no pre-process. 
		/// </summary>
		public override void PreProcess()
		{
			return;
		}

		/// <summary>
		/// Implement the PostProcess function of IProcess. 
		/// </summary>
		public override void PostProcess()
		{
			// The response is null if reduction throws, so later steps must handle a null
			// response.
			session.UpdateResponse = RemoveLowVersionUpdates(session.UpdateRequest);
		}

		/// <summary>
		/// Start 
		/// </summary>
		override public void Start()
		{
		}

		/// <summary>
		/// Cancel 
		/// </summary>
		override public void Cancel()
		{
		}
		#endregion

		

		/// <summary>
		/// Remove lower version updates and only keep the highest one. 
		/// </summary>
		/// <param name="updates"></param>
		/// <returns></returns>
		private IList RemoveLowVersionUpdates(IList updates)
		{
			// Any exception, including a null package or name, is logged to the console and turns
			// the whole result into null.
			try
			{
				Hashtable hash = new Hashtable();
				int nMax = updates.Count;
				for (int i =0; i < nMax; ++i)
				{
					Update currentUpdate =(Update) updates[i];

                    //
                    //If null, continue
                    //
                    if(currentUpdate == null)
                        continue;

                    //
                    //Get the index name, PackageName
                    //
                    string key = currentUpdate.Package.Name.ToLower();

					if (hash.ContainsKey(key) )
					{
						Update oldUpdate =(Update) hash[key];
						System.Console.WriteLine(oldUpdate.Package.Version);

                        // Equal versions, ignoring case, keep the update with the higher
                        // repository type value; on a tie the first one seen stays.
                        if( String.Compare(oldUpdate.Package.Version, currentUpdate.Package.Version, true, System.Globalization.CultureInfo.InvariantCulture)==0 )
                        {
                            if( currentUpdate.RepositoryType > oldUpdate.RepositoryType )
                                hash[key] = currentUpdate;
                        }
                        else
                        {
                            // The trailing caret is passed through to the version parser as it
                            // stands; when the parse returns false the newer-seen update replaces
                            // the stored one.
                            if( !Gur.LevelVersionParser.parseVersion(currentUpdate.Package.Version+"^", oldUpdate.Package.Version))
                                hash[key] = currentUpdate;
                        }

					}
					else
						hash.Add(key,currentUpdate);
				}
				// Order of the result follows hashtable order, not the order of the request.
				object[] resUpdate=new object[hash.Count] ;
				hash.Values.CopyTo(resUpdate, 0);

				return resUpdate;
			}
			catch(Exception e)
			{
				System.Console.WriteLine(e.ToString() );
				return null;
			}
		}

	}
}
