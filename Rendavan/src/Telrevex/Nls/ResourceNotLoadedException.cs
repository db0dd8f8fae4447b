namespace Telrevex.Nls
{
	using System;

	/// <summary>
	/// Thown  when loading the resources have been an error
	/// </summary>
	public class ResourceNotLoadedException :  Exception 
	{
		/// <summary>
		/// Default Constructor
		/// </summary>
		public ResourceNotLoadedException(){}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="msg">The message</param>
		public ResourceNotLoadedException(string msg):base(msg){}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="msg">The message</param>
		/// <param name="inner">The whole exception</param>
		public ResourceNotLoadedException(string msg, Exception inner):base(msg,inner){}

	}
}
