namespace Telrevex.FileDownloader
{
	/// <summary>
	/// The user cancelled a download or a credential prompt. It is a
	/// Rendavan.Engine.UserCancelException, so the engine handles it as a cancel.
	/// </summary>
	public class UserCancelException : Rendavan.Engine.UserCancelException
	{
		public UserCancelException(string msg) : base(msg) {}
	}
}
