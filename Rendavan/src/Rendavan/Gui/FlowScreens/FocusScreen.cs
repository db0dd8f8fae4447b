using System;

namespace Rendavan.Gui.FlowScreens
{
	/// <summary>
	/// A screen MainFrame shows in its action panel.
	/// </summary>
	public interface FocusScreen
	{
		/// <summary>
		/// Puts the focus on the control the user most likely wants next.
		/// </summary>
		void SetFocusScreen();

		/// <summary>
		/// The handlers of the screen's buttons, in the order the screen documents.
		/// </summary>
		void SetActions(EventHandler[] eh);
	}
}
