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

		/// <summary>
		/// The progress threads set texts and fonts from their own threads; the change is handed
		/// to the window's thread, where Mono's drawing must make it.
		/// </summary>
		public override string Text {
			get { return base.Text; }
			set {
				if (InvokeRequired)
					BeginInvoke(new MethodInvoker(delegate { base.Text = value; }));
				else
					base.Text = value;
			}
		}

		public override System.Drawing.Font Font {
			get { return base.Font; }
			set {
				if (InvokeRequired)
					BeginInvoke(new MethodInvoker(delegate { base.Font = value; }));
				else
					base.Font = value;
			}
		}
	}
}
