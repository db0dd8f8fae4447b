using System;
using System.Windows.Forms;
using Rendavan.Gui.Util;

namespace Rendavan.Gui.FlowScreens
{
	/// <summary>
	/// Message boxes of the program, owned by the main window once it exists.
	/// </summary>
	public class Messages
	{
		public enum MessageType { INFORMATION, ERROR, WARNING, QUESTION };
		/// <summary>
		/// OK is the answer of every box but a question, which is OK or CANCEL.
		/// </summary>
		public enum Response { OK, CANCEL };

		public Messages()
		{
		}

		/// <summary>
		/// Shows the message, with the details (if any) after a blank line, and waits for the
		/// answer. A call from a worker thread is run on the main window's thread. The last
		/// argument is not read; every caller passes false.
		/// </summary>
		public static Response ShowStaticMessage(string message, string title, string details, MessageType type, bool flag)
		{
			Control owner = ResourceManager.MainFrame as Control;
			if (owner != null && owner.InvokeRequired)
				return (Response) owner.Invoke(new ShowMessageDelegate(ShowStaticMessage), new object[] { message, title, details, type, flag });

			string text = (details == null || details.Length == 0) ? message : message + "\n\n" + details;
			MessageBoxButtons buttons = MessageBoxButtons.OK;
			MessageBoxIcon icon = MessageBoxIcon.Information;
			switch (type) {
				case MessageType.ERROR:
					icon = MessageBoxIcon.Error;
					break;
				case MessageType.WARNING:
					icon = MessageBoxIcon.Warning;
					break;
				case MessageType.QUESTION:
					icon = MessageBoxIcon.Question;
					buttons = MessageBoxButtons.OKCancel;
					break;
			}
			DialogResult result = (owner != null)
				? MessageBox.Show(owner, text, title, buttons, icon)
				: MessageBox.Show(text, title, buttons, icon);
			return (result == DialogResult.Cancel) ? Response.CANCEL : Response.OK;
		}

		private delegate Response ShowMessageDelegate(string message, string title, string details, MessageType type, bool flag);
	}
}
