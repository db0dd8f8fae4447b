using System;
using System.Collections;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Rendavan.Beans;

namespace Rendavan.Gui.Util
{
	/// <summary>
	/// Layout, font and size helpers of the screens, the results of an install run, and the
	/// system restart.
	/// </summary>
	public class Tools
	{
		[DllImport("tools.dll", EntryPoint="RestartSystem")]
		private static extern bool NativeRestartSystem();

		private static Font plainfont = SystemInformation.MenuFont;
		private static Font boldfont = new Font(SystemInformation.MenuFont, FontStyle.Bold);

		public static Font PlainFont {
			get { return plainfont; }
		}

		public static Font BoldFont {
			get { return boldfont; }
		}

		/// <summary>
		/// Installed and download-failed updates are counted, failed ones listed; a reboot is
		/// needed when an installed package asks for one. null gives empty results.
		/// </summary>
		public static ResultsInfo ParseResults(Update[] updates)
		{
			ResultsInfo info = new ResultsInfo();
			if (updates == null)
				return info;
			ArrayList failed = new ArrayList();
			foreach (Update u in updates) {
				if (u.Status == UpdateStatus.INSTALL_SUCCESSFUL) {
					info.InstalledUpdates++;
					if (u.Package.Reboot != null && u.Package.Reboot.Type == Telrevex.XmlPackageProcessor.RebootType.RebootRequired)
						info.RebootNeeded = true;
				} else if (u.Status == UpdateStatus.INSTALL_FAILED)
					failed.Add(u);
				else if (u.Status == UpdateStatus.DOWNLOAD_FAILED)
					info.DownloadFailedUpdates++;
			}
			if (failed.Count > 0)
				info.FailedUpdates = (Update[]) failed.ToArray(typeof(Update));
			return info;
		}

		/// <summary>
		/// YES or TRUE, in any case, is true; anything else, null included, is false.
		/// </summary>
		public static bool ParseTrueFalse(string value)
		{
			return value != null && (String.Compare(value.Trim(), "YES", true) == 0 || String.Compare(value.Trim(), "TRUE", true) == 0);
		}

		/// <summary>
		/// The size of a text on one line in the font.
		/// </summary>
		public static Size GetLineSize(string text, Font font)
		{
			return TextRenderer.MeasureText(text, font);
		}

		/// <summary>
		/// The size the control needs to show its text on one line, padding included; a button
		/// is never smaller than the usual 75 x 23.
		/// </summary>
		public static Size GetLineSize(Control c)
		{
			Size s = GetLineSize(c.Text, c.Font);
			int width = s.Width + c.Padding.Horizontal + 6;
			int height = s.Height + c.Padding.Vertical + 6;
			if (c is Button)
				return new Size(Math.Max(75, width + 14), Math.Max(23, height));
			return new Size(width, height);
		}

		/// <summary>
		/// The control's width, and the height its text needs wrapped in that width.
		/// </summary>
		public static Size GetOptimumSize(Control c)
		{
			Size s = TextRenderer.MeasureText(c.Text, c.Font, new Size(c.Width, Int32.MaxValue), TextFormatFlags.WordBreak);
			return new Size(c.Width, Math.Max(s.Height, c.MinimumSize.Height) + c.Padding.Vertical);
		}

		/// <summary>
		/// Puts the control at height y, as high as its wrapped text needs, and returns how far
		/// the next item goes down: that height plus the gap.
		/// </summary>
		public static int ArrangeItem(Control c, int y, int gap)
		{
			c.Size = GetOptimumSize(c);
			c.Location = new Point(c.Location.X, y);
			return c.Height + gap;
		}

		/// <summary>
		/// e.g. 0 Bytes, 512 Bytes, 1.5 KB, 20 MB, 1.25 GB.
		/// </summary>
		public static string GetByteSize(long bytes)
		{
			if (bytes < 1024)
				return bytes + " Bytes";
			if (bytes < 1024 * 1024)
				return (bytes / 1024.0).ToString("0.##") + " KB";
			if (bytes < 1024 * 1024 * 1024)
				return (bytes / (1024.0 * 1024)).ToString("0.##") + " MB";
			return (bytes / (1024.0 * 1024 * 1024)).ToString("0.##") + " GB";
		}

		/// <summary>
		/// Restarts the computer through tools.dll.
		/// </summary>
		public static void RestartSystem()
		{
			NativeRestartSystem();
		}
	}
}
