using System;

using Rendavan.Util;

namespace Rendavan.Gur
{
	/// <summary>
	/// The WOW64 file-system redirection switch as the Gur and Environment code name it:
	/// Is64bitOS, IsWow64RedirectionEnabled, EnableRedirection and DisableRedirection are the
	/// members of Rendavan.Util.RegistryUtil, which keeps the one redirection state of the
	/// process.
	/// </summary>
	public class Wow64 : RegistryUtil
	{
	}
}
