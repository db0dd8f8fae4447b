using System;
using System.Windows.Forms;
using Rendavan.Gui.Util;

namespace Rendavan.Gui.CustomComponents {
	/// <summary>
	/// A button in the plain font of the screens.
	/// </summary>
	public class SUButton : Button {

		public SUButton() : base() {
			this.Font = Tools.PlainFont;
		}
	}
}
