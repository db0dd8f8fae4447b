using System;

namespace Telrevex.Util.Log
{
	/// <summary>
	/// The levels a message is logged with, from the most detailed to the most serious. A logger
	/// writes the messages of its current level and of the levels above it.
	/// </summary>
	public enum Level
	{
		Finest,
		Finer,
		Fine,
		Debug,
		Config,
		Info,
		Warning,
		Warn,
		Error,
		Severe
	}
}
