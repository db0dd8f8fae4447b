using System;

namespace Rendavan.Gui.Util
{
	/// <summary>
	/// Shows the error of a process that failed while the task goes on.
	/// </summary>
	public delegate void showErrMsgDelegate(Exception e);
}
