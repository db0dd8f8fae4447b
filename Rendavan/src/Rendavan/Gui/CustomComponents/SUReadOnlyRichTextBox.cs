using System;
using System.Windows.Forms;
using Rendavan.Gui.Util;

namespace Rendavan.Gui.CustomComponents {
	/// <summary>
	/// A rich text box that shows text the user cannot change.
	/// </summary>
	public class SUReadOnlyRichTextBox : RichTextBox {

		public SUReadOnlyRichTextBox() : base() {
			this.Font = Tools.PlainFont;
			this.ReadOnly = true;
			this.BackColor = System.Drawing.SystemColors.Window;
		}
	}
}
