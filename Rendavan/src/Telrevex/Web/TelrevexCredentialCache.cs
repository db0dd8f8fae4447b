/*
 * Holds one server credential and one proxy credential in static fields that every caller in the
 * process shares, and keeps them in a Credential.cred file. Initialize fills the fields from that
 * file if it exists, and Save writes them back, each password turned into Base64 text by Protect
 * and read back by Unprotect.
 */
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Telrevex.Util;

namespace Telrevex.Web
{
	public class TelrevexCredentialCache
	{ 
		private static Credential dstCred = new Credential();
		private static Credential proxyCred = new Credential();

		public static Credential DstCred
		{
			get { return dstCred; }
			set { dstCred = value; }
		}

		public static Credential ProxyCred
		{
			get { return proxyCred; }
			set { proxyCred = value; }
		}

		public static void Initialize()
		{
			// GetParent of the assembly's path gives the folder that holds the assembly, so the
			// file sits beside it.
			DirectoryInfo curDir = Directory.GetParent(Assembly.GetExecutingAssembly().Location);
			FileSystemUtilities.CreateFolder(curDir);

			// The file layout is four lines, in this order: server username, server password,
			// proxy username, proxy password. Save protects the passwords for the current user.
			if (File.Exists(curDir + "\\Credential.cred"))
			{
				StreamReader reader = new StreamReader(curDir + "\\Credential.cred");
				dstCred.Username = reader.ReadLine();
				// A file shorter than four lines makes ReadLine return null, which Unprotect
				// passes through as a null password.
				dstCred.Password = Unprotect(reader.ReadLine());

				proxyCred.Username = reader.ReadLine();
				proxyCred.Password = Unprotect(reader.ReadLine());

				reader.Close();
			}

		}

		public static void Save()
		{
			// When all four values equal String.Empty nothing is written, so any existing file
			// stays as it was.
			if ( dstCred.Username != String.Empty || dstCred.Password != String.Empty  ||
				proxyCred.Username != String.Empty || proxyCred.Password != String.Empty )
			{
				DirectoryInfo curDir = Directory.GetParent(Assembly.GetExecutingAssembly().Location);
				FileSystemUtilities.CreateFolder(curDir);
				// Passing false overwrites the file instead of appending to it.
				StreamWriter writer = new StreamWriter(curDir + "\\Credential.cred", false);

				writer.WriteLine(dstCred.Username);
				writer.WriteLine(Protect(dstCred.Password));

				writer.WriteLine(proxyCred.Username);
				writer.WriteLine(Protect(proxyCred.Password));

				writer.Close();
			}

		}

		private static string Protect(string password)
		{
			return Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(password), null, DataProtectionScope.CurrentUser));
		}

		private static string Unprotect(string line)
		{
			if (line == null)
				return null;
			return Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(line), null, DataProtectionScope.CurrentUser));
		}
	}
}
