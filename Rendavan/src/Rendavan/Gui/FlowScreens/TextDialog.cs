/*
 * Shows a file in a modal, read-only rich text dialog and reports the user's Choice. The static
 * ShowTextDialog builds an instance, and the constructor loads the file, sets texts and lays out
 * the form. The instance ShowTextDialog then blocks until the form closes and returns the stored
 * choice. Paths starting with HTTP are downloaded to a temp folder first. Files are tried as RTF,
 * then as plain text, and a missing file disables Accept.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Rendavan.Gui.Util;
using Rendavan.Gui.CustomComponents;
using Rendavan.Util.Log;

namespace Rendavan.Gui.FlowScreens
{
	/// <summary>
	/// Class that implants the general form for the rtf view.
	/// </summary>
	public class TextDialog
	{
        /// <summary>
        /// User possible choices.
        /// </summary>
        public enum Choice {
            ACCEPT = 0,
			DECLINE = 1,
			FILENOTFOUND = 2
        }
        
		private Form textdialog;
        private SULabel heading; 
		private SULabel headexp;
		private SUButton accept;
		private SUButton decline;
		private SURichTextBox richtext;
		private string filepath;
		private bool showbuttons;
		private string title;
		/// <summary>
		/// Starts as DECLINE, so any close other than Accept reports a decline, unless loading
		/// already set FILENOTFOUND.
		/// </summary>
		private Choice choice = Choice.DECLINE;
		private RendavanLogger logger = RendavanLogger.Instance;

		/// <summary>
		/// Private, so instances come only from the static ShowTextDialog; all loading and layout
		/// happen here, before the form is shown.
		/// </summary>
		private TextDialog(string path, string title, bool buttons)
		{
			filepath = path;
			this.title = title;
			showbuttons = buttons;
			InitializeComponent();
			AdjustComponent();
		}

		private void InitializeComponent()
		{
			textdialog = new Form();
			richtext = new SURichTextBox();
			accept = new SUButton();
			decline = new SUButton();
            headexp = new SULabel();
            heading = new SULabel();
            textdialog.SuspendLayout();
            // 
            // richTextBox
            // 
            this.richtext.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left)
                | AnchorStyles.Right)));
            this.richtext.Location = new System.Drawing.Point(10, 9);
            this.richtext.Name = "richtext";
            this.richtext.Size = new System.Drawing.Size(422, 407);
            this.richtext.TabIndex = 0;
            this.richtext.Text = "Text here !";
            // 
            // accept
            // 
            this.accept.Location = new System.Drawing.Point(256, 432);
            this.accept.Name = "accept";
            this.accept.TabIndex = 1;
            this.accept.Text = "Accept";
            // 
            // decline
            // 
            this.decline.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.decline.Location = new System.Drawing.Point(336, 432);
            this.decline.Name = "decline";
            this.decline.TabIndex = 2;
            this.decline.Text = "Decline";
            // 
            // headexp
            // 
            this.headexp.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left)
                | AnchorStyles.Right)));
            this.headexp.Location = new System.Drawing.Point(10, 34);
            this.headexp.Name = "headexp";
            this.headexp.Size = new System.Drawing.Size(422, 38);
            this.headexp.TabIndex = 1;
            this.headexp.Text = "Indicate by clicking on the appropriate button below whether you accept or decline the terms of this license agreement";
            // 
            // heading
            // 
            this.heading.AutoSize = true;
            this.heading.Location = new System.Drawing.Point(10, 10);
            this.heading.Name = "heading";
            this.heading.Size = new System.Drawing.Size(78, 16);
            this.heading.TabIndex = 0;
            this.heading.Text = "Package License";
            // 
            // TextDialog
            // 
            this.textdialog.AcceptButton = this.accept;
            this.textdialog.BackColor = System.Drawing.SystemColors.Window;
            this.textdialog.CancelButton = this.decline;
            this.textdialog.ClientSize = new System.Drawing.Size(442, 466);
            this.textdialog.Controls.Add(this.decline);
            this.textdialog.Controls.Add(this.accept);
            this.textdialog.Controls.Add(this.richtext);
            this.textdialog.Controls.Add(this.headexp);
            this.textdialog.Controls.Add(this.heading);
            this.textdialog.MaximizeBox = false;
            this.textdialog.MinimizeBox = false;
            this.textdialog.Name = "TextDialog";
            this.textdialog.ShowInTaskbar = false;
            this.textdialog.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.textdialog.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.textdialog.Text = "TextDialog";
            this.textdialog.ResumeLayout(false);
        }
        
		private void AdjustComponent()
		{
			logger.Fine("Adjusting the text dialog");
			SetNLSTexts();
			textdialog.Text = title;
			textdialog.Icon = ResourceManager.Icon;
			richtext.ReadOnly = true;
			// With no path there is nothing to load, so Accept is disabled and the result becomes
			// FILENOTFOUND.
			if(filepath == null) {
				logger.Severe("Cannot display a 'null' file.");
				 richtext.Text = "";
				 accept.Enabled = false;
				 choice = Choice.FILENOTFOUND;
			}
			else {
				try {//Try to load the file as RTF.
					
					// The download goes to a ThinInstaller folder under the temp path, named after
					// the last URL segment. An existing file there is reused without downloading
					// again.
					if(filepath.ToUpper().StartsWith("HTTP"))
					{
						string FileName = System.IO.Path.GetFileName(filepath);
						string path = System.IO.Path.GetTempPath() + @"\ThinInstaller\" + FileName;
						if(!System.IO.File.Exists(path))
							Telrevex.Web.HttpDownloader.Instance.SetParams(filepath, path, Telrevex.Web.TelrevexCredentialCache.DstCred, Telrevex.Web.TelrevexCredentialCache.ProxyCred).Download();
						// Checking again after the download turns a failed download into a
						// FileNotFoundException, which reaches the FILENOTFOUND branch below.
						if(System.IO.File.Exists(path))
							richtext.LoadFile(path,RichTextBoxStreamType.RichText);
						else
							throw new System.IO.FileNotFoundException("The file was not downloaded.", path);
					}
					else if(System.IO.File.Exists(filepath))
						richtext.LoadFile(filepath,RichTextBoxStreamType.RichText);
					else
						throw new System.IO.FileNotFoundException("The file does not exist.", filepath);
				}
				catch (System.IO.FileNotFoundException err) {
					// Same outcome as a null path: empty text, Accept disabled, FILENOTFOUND.
					logger.Severe("File was not found!",err);
					richtext.Text = "";
					accept.Enabled = false;
					choice = Choice.FILENOTFOUND;
				}
				catch (Exception) {
					// Other failures, such as the ArgumentException RichTextBox raises for content
					// that is not RTF, retry with the same path rules as plain text. If the file
					// is then absent nothing loads, yet Accept stays enabled, and errors thrown
					// here escape the constructor.
					logger.Info("Error trying to load <"+filepath+"> as an RTF file. Loading it as plain text");
					if(filepath.ToUpper().StartsWith("HTTP"))
					{
						string FileName = System.IO.Path.GetFileName(filepath);
						string path = System.IO.Path.GetTempPath() + @"\ThinInstaller\" + FileName;
						if(!System.IO.File.Exists(path))
							Telrevex.Web.HttpDownloader.Instance.SetParams(filepath, path, Telrevex.Web.TelrevexCredentialCache.DstCred, Telrevex.Web.TelrevexCredentialCache.ProxyCred).Download();
						if(System.IO.File.Exists(path))
							richtext.LoadFile(path, RichTextBoxStreamType.PlainText);
					}
					else if(System.IO.File.Exists(filepath))
						richtext.LoadFile(filepath, RichTextBoxStreamType.PlainText);
				}
			}
            accept.Click += new EventHandler(UserAccepted);
            if (SystemInformation.HighContrast) richtext.Font = Tools.PlainFont;
            accept.Size = Tools.GetLineSize(accept);
            decline.Size = Tools.GetLineSize(decline);
            // The size scales with the menu font's truncated point size; a 9 pt font gives 410 by
            // 460.
            textdialog.Size = new Size(230 + (int)SystemInformation.MenuFont.Size * 20, 280 + (int)SystemInformation.MenuFont.Size * 20);
            ArrangeItems();
        }
        
		/// <summary>
		/// The choice is set before Close so that ShowTextDialog, which returns once the form
		/// closes, reports ACCEPT.
		/// </summary>
		private void UserAccepted(object sender, EventArgs args)
		{
			logger.Info("User accepted the package license: "+textdialog.Text);
			choice = Choice.ACCEPT;
			textdialog.Close();
		}
        
		private  void SetNLSTexts()
		{
			logger.Fine("Loading all the required text dialog strings");
			// Texts are only localized when the buttons are shown; otherwise ArrangeItems hides
			// these controls.
			if(showbuttons) {
                heading.Text = ResourceManager.GetString("PACKAGE_LICENSE_TEXT");
                headexp.Text = ResourceManager.GetString("PACKAGE_LICENSE_HEADING_TEXT");
                accept.Text = ResourceManager.GetString("ACCEPT_TEXT");
                decline.Text = ResourceManager.GetString("DECLINE_TEXT");
			}
		}
               
		/// <summary>
		/// With buttons, the heading and explanation stack from y 15 and the text box starts below
		/// them. CaptionHeight is subtracted because the form height includes the title bar. The
		/// buttons share one bottom row, with Decline's right edge 20 px from the form edge and a
		/// 10 px gap before Accept.
		/// </summary>
		private void ArrangeItems()
		{
			logger.Finer("Arranging Text dialog components");
			if(showbuttons) {
                int y = 15;
                y += Tools.ArrangeItem(heading, y, 5);
                y += Tools.ArrangeItem(headexp, y, 0);
                richtext.Location = new Point(10, y);
                y = textdialog.Height - 20 - decline.Height - SystemInformation.CaptionHeight;
                richtext.Size = new Size(textdialog.Width - 20, y - 10 - richtext.Location.Y);
                int x = textdialog.Width - 30 - decline.Width - accept.Width;
                accept.Location = new Point(x, y);
                decline.Location = new Point(x + 10 + accept.Width, y);
            }
			else {
                // Without buttons, all four controls are hidden and the text box fills the client
                // area with 10 px margins.
                heading.Visible = false;
                headexp.Visible = false;
                accept.Visible = false;
                decline.Visible = false;
                richtext.Location = new Point(10, 10);
                richtext.Size = new Size(textdialog.Width - 20, textdialog.Height - 20 - SystemInformation.CaptionHeight);
            }
		}

		/// <summary>
		/// Main method which creates the dialog with the text. Static and public.
		/// </summary>
		public static Choice ShowTextDialog(string path, string title, bool showbuttons, IWin32Window owner)
		{
			TextDialog dialog = new TextDialog(path, title, showbuttons);
			return dialog.ShowTextDialog(owner);
		}

		/// <summary>
		/// Method to show the form. Public.
		/// </summary>
		public Choice ShowTextDialog(IWin32Window owner)
		{	
			// Blocks until closed. Decline carries DialogResult.Cancel, so it closes the dialog
			// without a handler. The closed dialog is not shown again.
			textdialog.ShowDialog(owner);
			textdialog.Dispose();
			return choice;
		}
	}
}
