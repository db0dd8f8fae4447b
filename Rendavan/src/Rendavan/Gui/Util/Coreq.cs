/*
 * Wraps one update and its corequisite entries, exposing the name, status and repository type used
 * when walking corequisite chains.
 */
using System;
using Rendavan.Beans;

namespace Rendavan.Gui.Util
{
	/// <summary>
	/// Class that wraps the update objects
	/// </summary>
	class Coreq
	{
		Rendavan.Beans.Update update;
		Coreq[] coreqlist = null;

		public Coreq(Rendavan.Beans.Update up, Coreq[] list) {
			this.update = up;
			this.coreqlist = list;			
		}

		/// <summary>
		/// Name and version are joined with no separator, so "abc" and "1.2" give "abc1.2".
		/// </summary>
		public string Name {
			get {
				return update.Package.Name + update.Package.Version;
			}
		}

		public UpdateStatus Status {
			get {
				return update.Status;
			}
		}
		
		public RepositoryTypes RepositoryType {
			get {
				return update.RepositoryType;
			}
		}		

		public Coreq[] CoreqList {
			get {
				return coreqlist;
			}
		}
		
	}
}
