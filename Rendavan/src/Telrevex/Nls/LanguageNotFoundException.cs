namespace Telrevex.Nls
{
	using System;

	/// <summary>
	/// LanguageNotFoundException class used by the language provides
	/// to throw a exception when the language in not found
	/// </summary>
	public class LanguageNotFoundException : System.Exception
	{
		/// <summary>
		/// Default Constructor
		/// </summary>
		public LanguageNotFoundException()
		{}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="msg">The message</param>
		public LanguageNotFoundException(string msg)
			: base (msg)
		{}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="msg">The message</param>
		/// <param name="inner">The whole exception</param>
		public LanguageNotFoundException(string msg, Exception inner)
			: base(msg, inner)
		{}
	}
}
