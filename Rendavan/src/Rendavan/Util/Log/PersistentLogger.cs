/*
 * Keeps a per-machine record of update installation outcomes. One lazily created instance opens a
 * single text file under the common application data folder and holds its writer open. When the
 * file does not exist yet, it gets a header with MTM, OS and OS-language values read from
 * EnvironmentManager. Later runs append below that header, one line per update. Each line is
 * flushed as soon as it is written, and the finalizer closes the writer.
 */
using System;
using System.IO;
using Rendavan.Util;
using Rendavan.Beans;

namespace Rendavan.Util.Log
{
	public class PersistentLogger
	{
		readonly String fullPath;
		private static PersistentLogger logger;

		readonly StreamWriter writer;

		public static PersistentLogger Instance
		{
			get
			{
				if (logger == null)
					logger = new PersistentLogger();
				return logger;
			}
		}

		public string FullPath
		{
			get { return fullPath; }
		}
		/// <summary>
		/// Creates the two nested folders one level at a time, then names the file after the
		/// machine, so a machine called PC01 writes to PC01Installation.log.
		/// </summary>
		private PersistentLogger()
		{
			String folder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
			DirectoryInfo dirInfo = new DirectoryInfo(Path.Combine(folder, "Evritra"));
			if (!dirInfo.Exists)
				dirInfo.Create();

			dirInfo = new DirectoryInfo(Path.Combine(dirInfo.FullName, "ThinInstaller"));
			if (!dirInfo.Exists)
				dirInfo.Create();

			String fileName = System.Environment.MachineName;

			fullPath = Path.Combine(dirInfo.FullName, fileName + "Installation.log");
			if (File.Exists(fullPath))
				writer = File.AppendText(fullPath);
			else
			{
				writer = new StreamWriter(fullPath);
				writer.WriteLine("MTM: " + Rendavan.Environment.EnvironmentManager.Instance.MTM);
				writer.WriteLine("OS: " + Rendavan.Environment.EnvironmentManager.Instance.QOS);
				writer.WriteLine("OSLang: " + Rendavan.Environment.EnvironmentManager.Instance.QOSLang);
				writer.WriteLine();
				writer.WriteLine("Package ID : Package Description : Date : Installation status");
				writer.WriteLine();
				writer.Flush();
			}
		}

		/// <summary>
		/// Adds a blank line to separate this run's entries, then closes the file; any error here
		/// is swallowed because a finalizer has no caller to report to.
		/// </summary>
		~PersistentLogger()
		{
			try
			{
				if (writer != null)
				{
					writer.WriteLine();
					writer.Flush();
					writer.Close();
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Writes one line in the same order as the header's column line. A null or empty Id or
		/// Title is written as "unknown", and the date is in month/day/year form.
		/// </summary>
		public void LogUpdate(Update update, bool success)
		{
			writer.Write(StringUtil.IsNullOrEmpty(update.Id) ? "unknown" : update.Id);
			writer.Write(" : ");
			writer.Write(StringUtil.IsNullOrEmpty(update.Title) ? "unknown" : update.Title);
			writer.Write(" : ");
			writer.Write(DateTime.Now.ToString("MM/dd/yyyy"));
			writer.Write(" : ");
			writer.WriteLine(success ? "Success" : "Failed");
			writer.Flush();
		}

		/// <summary>
		/// Maps the package severity type to a label; a missing package, missing severity or
		/// unmatched type gives "unknown".
		/// </summary>
		private static String ConvertToSeverityString(Update update)
		{
			if (update.Package != null && update.Package.Severity != null)
			{
				switch (update.Package.Severity.Type)
				{
					case (int)SeverityConstants.Type.CRITICAL:
						return "Critical";
					case (int)SeverityConstants.Type.RECOMMENDED:
						return "Recommended";
					case (int)SeverityConstants.Type.OPTIONAL:
						return "Optional";
					default:
						return "unknown";
				}
			}
			else
				return "unknown";
		}
	}
}
