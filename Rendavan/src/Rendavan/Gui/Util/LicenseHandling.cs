using System;
using System.Collections;
using Rendavan.Beans;
using Rendavan.Gui.Util;
using Rendavan.Util.Log;
using Rendavan.Environment;
using Telrevex.Util;

namespace Rendavan.Gui.Util
{
	/// <summary>
	/// Handles license agreements and corequisite updates.
	/// </summary>
	class LicenseHandling
	{
		GUIController controller = null;
		RendavanLogger logger = RendavanLogger.Instance;
		Rendavan.Beans.Update[] installdetails = null;
		Rendavan.Beans.Update[] alldetails = null;

		ArrayList installupdateslist = null;
		ArrayList allupdateslist = null;
		Hashtable index = null;
		Hashtable checking = new Hashtable();
		bool[] askedlicense = null;
		bool[] acceptedlicense = null;

		public LicenseHandling(Rendavan.Beans.Update[] installdetails, Rendavan.Beans.Update[] alldetails, GUIController c) {
			this.controller = c;
			this.index = new Hashtable();
			this.installupdateslist = GetList(installdetails, false);
			this.allupdateslist = GetList(alldetails, true);
			this.alldetails = alldetails;
			// One slot per entry of alldetails, using the same positions as the name index, so
			// each license is asked about at most once.
			this.askedlicense = new bool[alldetails.Length];
			for (int i=0; i<alldetails.Length; i++)
				this.askedlicense[i] = false;
			this.acceptedlicense = new bool[alldetails.Length];
			for (int i=0; i<alldetails.Length; i++)
				this.acceptedlicense[i] = false;
		}

		public Rendavan.Beans.Update[] InstallDetails {
			get {
				return installdetails;
			}
		}

		private ArrayList GetList(Rendavan.Beans.Update[] details, bool makeindex) {
			ArrayList list = new ArrayList();
			for(int i=0; i<details.Length; i++) {
				// The key is the package name joined to its version, matching Coreq.Name. A
				// duplicate key in alldetails makes Hashtable.Add throw.
				string key = details[i].Package.Name + details[i].Package.Version;
				if (details[i].Detector != null) 
					list.Add(new Coreq(details[i], GetCorreqList(details[i].Detector.CoreqUpdates)));
				else
					list.Add(new Coreq(details[i], GetCorreqList(null)));
				if (makeindex) {
					logger.Info("Add key to Hashtable. Key: " + key + ", value: " + i);
					// Positions are stored as strings and read back with int.Parse wherever they
					// are used.
					index.Add(key, i + ""); // Integer to string
				}
			}
			return list;
		}

		private Coreq[] GetCorreqList(Update[] list) {
			if (list!=null) {
				Coreq[] coreqlist =new Coreq[list.Length];
				for (int i=0; i<list.Length; i++) {
					coreqlist[i] = new Coreq(list[i], null);
				}
				return coreqlist;
			}
			return new Coreq[0];
		}

		/// <summary>
		/// Process licenses and corequisite updates
		/// </summary>
		public void ProcessUpdates() {
			// Licenses are checked before corequisites are added, so an update whose own chain is
			// refused is dropped before its dependents are pulled in.
			ShowLicenses();
			AddCorequiredUpdates();
			GenerateArrays();
		}

		private void GenerateArrays() {
			installdetails = new Rendavan.Beans.Update[installupdateslist.Count];
			for (int i = 0; i < installdetails.Length; i++) {
				Coreq coreq = (Coreq)installupdateslist[i];
				// Every name must be present in the index built from alldetails, or the cast of
				// null and int.Parse throw.
				int pos = int.Parse((string)index[coreq.Name]);
				installdetails[i] = alldetails[pos];
			}
		}

		private void ShowLicenses() {
			int i=0;
			// The index only moves forward when an entry is kept; after RemoveAt the next entry
			// shifts into position i.
			while (i<installupdateslist.Count) {
				Coreq req = null;
				req = (Coreq) installupdateslist[i];
				if (ConditionSatisfied(req)) {
					i++;
				} else {
					installupdateslist.RemoveAt(i);
				}
			}
		}

		private void AddCorequiredUpdates() {
			// The count is read on every pass, so corequisites appended during the loop are also
			// visited.
			for (int i=0; i<installupdateslist.Count; i++) {
				Coreq req = null;
				req = (Coreq) installupdateslist[i];
				AddCorequiredUpdates(req);
			}
		}

		// Recursive function to add coreq updates
		private void AddCorequiredUpdates(Coreq current) {
			// This method adds every coreq found in the tree
			AddCoreq(current);

			// This method validates and adds dependent updates
			int pos = int.Parse((string)index[current.Name]);
			// Corequisites are taken from the full list entry, because the Coreq objects in a list
			// carry a null list of their own.
			Coreq[] coreq = ((Coreq)allupdateslist[pos]).CoreqList;
			if (coreq.Length!=0) {
				for (int i=0; i<coreq.Length; i++) {
					// A corequisite already in the list is visited by the loop over the list.
					if (AddCoreq(coreq[i]))
						AddCorequiredUpdates(coreq[i]);
				}
			}
		}

		private bool AddCoreq(Coreq current) {
			int size = installupdateslist.Count;
			int pos=0;
			bool found = false;
			// A linear search by name keeps the list free of duplicates. True when the entry was
			// added.
			while((!found) && (pos < size)) {
				if (((Coreq) installupdateslist[pos]).Name.Equals(current.Name)) {
					found = true;
				}
				else {
					pos++;
				}
			}
			if (!found) installupdateslist.Add(current);
			return !found;
		}

		private bool ConditionSatisfied(Coreq current) {
			bool result = false;
			// An update is accepted only if every corequisite is accepted first, in list order.
			// The first refusal stops the check. An update already being checked further up a
			// circular chain counts as accepted here; its own check decides it.
			if (checking.Contains(current.Name))
				return true;
			if (current.CoreqList.Length==0) {
				result = DisplayPackageLicense(current);
			}
			else {
				Coreq[] list = current.CoreqList;
				bool stillvalid = true;
				checking.Add(current.Name, null);
				for (int i=0; stillvalid && (i < list.Length); i++) {
					if (!ConditionSatisfied((Coreq)allupdateslist[int.Parse((string)index[list[i].Name])])) { 
						stillvalid = false;
					}
				}                        
				checking.Remove(current.Name);
				if (stillvalid) {
					result = DisplayPackageLicense(current);
				}
			}
			return result;
		}

		private bool DisplayPackageLicense(Coreq current) {
			bool result = false;
			if ((current.RepositoryType == RepositoryTypes.LOCAL) 
				|| (current.RepositoryType == RepositoryTypes.PRELOAD)) {
					// For local and preload repositories the license can be skipped by setting
					// IgnoreLocalLicense to YES, in any letter case.
					if (StringUtilities.Compare(EnvironmentManager.Instance.IgnoreLocalLicense, "YES", true))
						return true;
			}

			// ask for each license only once
			int pos = int.Parse((string)index[current.Name]);
			if (alldetails[pos].LicenseAvailable) {
				if (!askedlicense[pos]) {
					result = this.controller.AskForLicenseAgreement(alldetails[pos]);
					acceptedlicense[pos] = result;
					askedlicense[pos] = true;
				} else {
					// A later request reuses the first answer, so a license shared by several
					// updates is shown only once.
					result = acceptedlicense[pos];
				}	
			} else {
				result = true;
			}
			return result;
		}

	}
}
