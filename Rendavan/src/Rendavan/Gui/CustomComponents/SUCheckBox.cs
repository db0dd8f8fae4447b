using System;
using System.Windows.Forms;
using Rendavan.Gui.Util;

namespace Rendavan.Gui.CustomComponents {
	/// <summary>
	/// A check box in the plain font of the screens.
	/// </summary>
	public class SUCheckBox : CheckBox {

		public SUCheckBox() : base() {
			this.Font = Tools.PlainFont;
		}
	}
}
