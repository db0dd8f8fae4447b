using System;
using Rendavan.Beans;

namespace Rendavan.Gui.CustomComponents {
	/// <summary>
	/// An update of the pick list and whether it is ticked, so the choice survives going from
	/// the pick list to the review screen and back.
	/// </summary>
	public class UpdateDetails {

		private Update update;
		private bool ischecked;

		public UpdateDetails(Update update, bool ischecked) {
			this.update = update;
			this.ischecked = ischecked;
		}

		public Update Update {
			get { return update; }
		}

		public bool Checked {
			get { return ischecked; }
			set { ischecked = value; }
		}
	}
}
