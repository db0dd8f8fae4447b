using System;
using System.Windows.Forms;
using Rendavan.Gui.Util;

namespace Rendavan.Gui.CustomComponents {
	/// <summary>
	/// A tab control in the plain font of the screens.
	/// </summary>
	public class SUTabControl : TabControl {

		public SUTabControl() : base() {
			this.Font = Tools.PlainFont;
		}
	}
}
