using System;
using System.Windows.Forms;
using Rendavan.Gui.Util;

namespace Rendavan.Gui.CustomComponents {
	/// <summary>
	/// A label in the plain font of the screens.
	/// </summary>
	public class SULabel : Label {

		public SULabel() : base() {
			this.Font = Tools.PlainFont;
		}
	}
}
