using System;
using System.Windows.Forms;
using Rendavan.Gui.Util;

namespace Rendavan.Gui.CustomComponents {
	/// <summary>
	/// A rich text box in the plain font of the screens.
	/// </summary>
	public class SURichTextBox : RichTextBox {

		public SURichTextBox() : base() {
			this.Font = Tools.PlainFont;
		}
	}
}
