using System;
using System.Windows.Forms;
using Rendavan.Gui.Util;

namespace Rendavan.Gui.CustomComponents {
	/// <summary>
	/// A text box in the plain font of the screens.
	/// </summary>
	public class SUTextBox : TextBox {

		public SUTextBox() : base() {
			this.Font = Tools.PlainFont;
		}
	}
}
