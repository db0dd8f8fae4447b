using System;
using System.Windows.Forms;
using Rendavan.Gui.Util;

namespace Rendavan.Gui.CustomComponents {
	/// <summary>
	/// A link in the plain font of the screens.
	/// </summary>
	public class SULinkLabel : LinkLabel {

		public SULinkLabel() : base() {
			this.Font = Tools.PlainFont;
		}
	}
}
