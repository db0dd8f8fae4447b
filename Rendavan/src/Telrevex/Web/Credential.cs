using System;

namespace Telrevex.Web
{
	/// <summary>
	/// A user name and password for a server or a proxy; both start empty.
	/// </summary>
	public class Credential
	{
		private string username = String.Empty;
		private string password = String.Empty;

		public string Username
		{
			get { return username; }
			set { username = value; }
		}

		public string Password
		{
			get { return password; }
			set { password = value; }
		}
	}
}
