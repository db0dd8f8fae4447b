using System;

namespace Rendavan.Gui.Util
{
	/// <summary>
	/// Ends a search because the program must restart first; ProgressThread then only shows
	/// the message, without marking the step failed or going back to the main screen.
	/// </summary>
	public class RestartNeededException : Exception
	{
		public RestartNeededException(string msg) : base(msg)
		{
		}
	}
}
