/*
 * An ApplicationException subtype offering parameterless, message, and
 * message-with-inner-exception constructors.
 */
using System;

namespace Rendavan.GenericPackageInstaller
{
	public class ExtractCommandExecutionExeption: ApplicationException
	{
		public ExtractCommandExecutionExeption()
		{
		}
		public ExtractCommandExecutionExeption(String str):base(str)
		{
		}
		public ExtractCommandExecutionExeption(String str,Exception exc):base(str,exc)
		{
		}
	}
}
