namespace Rendavan.CommandLine
{
	/// <summary>
	/// Command-line mode. Its exit code is kept here for every mode.
	/// </summary>
	public class CommandLineParameters
	{
		/// <summary>
		/// The exit codes of the application. The engine sets 1 itself when an update fails.
		/// </summary>
		public enum ReturnCode
		{
			SUCCESS = 0,
			ERROR_INSTALL = 1,
			ERROR_GET_LIST = 2,
			ERROR_PARAMETERS = 3
		}

		/// <summary>
		/// Startup returns this value as the exit code in every mode.
		/// </summary>
		private static int appReturnCode = (int)ReturnCode.SUCCESS;

		public CommandLineParameters()
		{
		}

		public static int AppReturnCode
		{
			get { return appReturnCode; }
			set { appReturnCode = value; }
		}
	}
}
