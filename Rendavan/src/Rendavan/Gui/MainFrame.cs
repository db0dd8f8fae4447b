using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Drawing;
using System.ComponentModel.Design;
using System.Management;
using Rendavan.Util.Log;
using Rendavan.Gui.FlowScreens;
using Rendavan.Gui.Util;
using Rendavan.Gui.CustomComponents;
using Rendavan.CommandLine;
using Rendavan.Beans;
using Rendavan.Environment;
using Telrevex.Util;

namespace Rendavan.Gui {
	/// <summary>
	/// MainFrame is the window which hosts the flowscreens
	/// </summary>
	public class MainFrame : Form {

		/// <summary>
		/// Passed as hWndInsertAfter to SetWindowPos; -1 and -2 are the topmost and non-topmost
		/// placement values.
		/// </summary>
		private IntPtr HWND_TOPMOST = new IntPtr(-1);
		private IntPtr HWND_NOTOPMOST = new IntPtr(-2);
		private IntPtr HWND_TOP = new IntPtr(0);
		/// <summary>
		/// With both flags set, SetWindowPos ignores the x, y, cx and cy arguments and only changes
		/// the z-order.
		/// </summary>
		private UInt32 SWP_NOSIZE = 0x0001;
		private UInt32 SWP_NOMOVE = 0x0002;

		[DllImport("user32.dll")]
		public static extern IntPtr GetWindowThreadProcessId(IntPtr hWnd, IntPtr ProcessId);
		[DllImport("user32.dll")]
		public static extern IntPtr AttachThreadInput(IntPtr idAttach, IntPtr idAttachTo, int fAttach);
		[DllImport("user32.dll")]
		public static extern bool SetForegroundWindow(IntPtr hWnd);
		[DllImport("user32.dll")]
		public static extern IntPtr GetForegroundWindow();
		[DllImport("user32.dll")]
		public static extern bool SetWindowPos(
			IntPtr hWnd,                // window handle
			IntPtr hWndInsertAfter,     // placement-order handle
			int x,                      // horizontal position
			int y,                      // vertical position
			int cx,                     // width
			int cy,                     // height
			uint uFlags                 // window positioning flags
			);
		private Panel helppanel = null;
		private Panel helpline = null;
		private Panel actionpanel = null;
		private NavigationItem aboutItem = null;
		private Masthead masthead = null;
		private About about = null;

		private GUIController controller = null;
		// Screen declaration
		private PickList picklist = null;
		private ReviewUpdates reviewupdates = null;
		private Control currentcontrol = null;

		private RendavanLogger logger = RendavanLogger.Instance;
		private bool bIsFirstShow = false;
		private static bool systemShutdown = false;
		/// <summary>
		/// Sent to each top-level window before log off, shutdown or reboot; WndProc records it so
		/// OnClosing lets the close through.
		/// </summary>
		private static int WM_QUERYENDSESSION = 0x11;
		private bool pauseAndResumeMode = false;

		public MainFrame() {
			InitializeComponent();
			AdjustComponent();
		}

		private void InitializeComponent()
		{
			this.masthead = new Masthead();
			this.aboutItem = new NavigationItem();
			this.actionpanel = new Panel();
			this.helpline = new Panel();
			this.helppanel = new Panel();
			
			this.helppanel.SuspendLayout();
			this.SuspendLayout();
			
			//
			// masthead
			// 
			this.masthead.Dock = DockStyle.Top;
			this.masthead.Location = new Point(0, 0);
			this.masthead.Name = "masthead";
			this.masthead.Size = new Size(534, 39);
			this.masthead.TabIndex = 0;
			this.masthead.Text = "Get New Updates";
			
			// 
			// aboutItem
			// 
			this.aboutItem.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right));
			this.aboutItem.BackColor = System.Drawing.SystemColors.Window;
			this.aboutItem.Cursor = System.Windows.Forms.Cursors.Hand;
			this.aboutItem.CursorType = System.Windows.Forms.Cursors.Hand;
			this.aboutItem.Location = new System.Drawing.Point(462, 0);
			this.aboutItem.Name = "About";
			this.aboutItem.Size = new System.Drawing.Size(67, 30);
			this.aboutItem.TabIndex = 1;
			
			// 
			// actionpanel
			// 
			this.actionpanel.BackColor = System.Drawing.SystemColors.Window;
			this.actionpanel.Dock = DockStyle.Fill;
			this.actionpanel.Location = new System.Drawing.Point(0, 70);
			this.actionpanel.Name = "actionpanel";
			this.actionpanel.Size = new System.Drawing.Size(534, 396);
			this.actionpanel.TabIndex = 0;
			
			// 
			// helpline
			// 
			this.helpline.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.helpline.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.helpline.Location = new System.Drawing.Point(0, 30);
			this.helpline.Name = "helpline";
			this.helpline.Size = new System.Drawing.Size(534, 1);
			this.helpline.TabIndex = 1;
			
			// 
			// helppanel
			// 
			this.helppanel.BackColor = System.Drawing.SystemColors.Window;
			this.helppanel.Controls.Add(this.helpline);
			this.helppanel.Controls.Add(this.aboutItem);
			this.helppanel.Dock = System.Windows.Forms.DockStyle.Top;
			this.helppanel.Location = new System.Drawing.Point(0, 39);
			this.helppanel.Name = "helppanel";
			this.helppanel.Size = new System.Drawing.Size(534, 31);
			this.helppanel.TabIndex = 1;
			
			// 
			// MainFrame
			// 
			this.BackColor = System.Drawing.SystemColors.ActiveCaptionText;
			this.ClientSize = new System.Drawing.Size(534, 400);
			this.Controls.Add(this.actionpanel);
			this.Controls.Add(this.helppanel);
			this.Controls.Add(this.masthead);
			this.MinimumSize = new System.Drawing.Size(534, 400);
			this.Name = "MainFrame";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "ZalneRia Thin Installer";
			this.helppanel.ResumeLayout(false);
			
			this.Load += new System.EventHandler(this.MainFrame_Load);
			this.Activated += new EventHandler(this.MainFrame_Activated);
			this.ResumeLayout(false);
		}

		///the control displayed in the action panel
		public Control CurrentControl {
			get {
				return currentcontrol;
			}
		}
		
		/// <summary>
		/// Posittion of this Form and set the NLS texts on the components.
		/// </summary>
		private void AdjustComponent() {
			logger.Fine("Adjusting MainFrame...");
			// set texts
			SetNLSTexts();
		  
			// set ICONs
			this.Icon = ResourceManager.Icon;
		  
			// set the about item parameters
			aboutItem.SelectedImage = NavigationItem.ItemImage.HELP;
		    // AdjustComponent must run only once, or each later call attaches ShowAbout again and
		    // one click opens the dialog several times.
		    aboutItem.Click += new EventHandler(ShowAbout);
			   
			// the location is relative to the help panel
		  	Size size = Tools.GetLineSize(this.aboutItem);
		  	aboutItem.Size = size;
		  	// Right-aligns the item with a 10 pixel margin, e.g. a panel 534 wide and an item 67
		  	// wide give x = 457.
		  	aboutItem.Location = new Point(this.helppanel.Width - 10 - size.Width, 3);
		  	// The panel grows with the measured text height plus 6, so larger fonts are not
		  	// clipped.
		  	helppanel.Size = new Size(helppanel.Size.Width, size.Height + 6);
		  
			// set behaviors
			this.KeyPreview = true;
		  	this.FormBorderStyle = FormBorderStyle.FixedDialog;
		  	
		  	// determines the display resolution. currently only high(120dpi) or normal(96dpi) is support.
		  	Graphics graphics = CreateGraphics();
		  	// Only two sizes are chosen: below 120 dpi gives 640x480, and 120 dpi or more gives
		  	// 680x510.
		  	if(graphics.DpiX<120) {
		  	  this.Size = new Size(640, 480);
		  	} else {
		  	  this.Size = new Size(680, 510);
		  	}
		  	graphics.Dispose();
		}

		/// <summary>
		/// Set the NLS texts of this Window
		/// </summary>
		private void SetNLSTexts() {
			logger.Fine("Loading required NLS strings for MainFrame...");
			this.Text =  ResourceManager.ProductName;
		  	aboutItem.Text = ResourceManager.GetString("ABOUT_TEXT", new string[0]);
		}

		/// <summary>
		/// Open the about screen.
		/// </summary>
		private void ShowAbout(object sender, EventArgs args) {
			logger.Info("About screen will be displayed.");
		  	GetAbout().ShowDialog();
		  	aboutItem.Invalidate();
		}

		/// <summary>
		/// Returns the about screen.
		/// </summary>
		private About GetAbout() {
			// The dialog is created on first use and kept, so it keeps its state between openings.
			if (about == null)
		    	about = new About();
		  	return about;
		}

		/// <summary>
		/// Remove old control from action panel, 
		/// Add a new control to action panel, 
		/// and set focus on the control.
		/// </summary>
		private void SetActionPanel(Control uc) {
			logger.Fine("Adding " + uc + " to Action Pane");
			this.actionpanel.SuspendLayout();	      
			// Old screens are removed and disposed; each screen shown is a new one, built before
			// this call from what the old one holds.
			if (currentcontrol != null) {
				this.actionpanel.Controls.Remove(currentcontrol);
				currentcontrol.Dispose();
			}
			this.actionpanel.Controls.Add(uc);
		  	currentcontrol = uc;
		  	uc.Dock = DockStyle.Fill;
		  	uc.Location = new Point(0, 0);
		  	uc.Size = actionpanel.Size;
		  	uc.TabIndex = 0;
			this.actionpanel.ResumeLayout(false);
		   	((FocusScreen)uc).SetFocusScreen();
	  }
	
     	/// <summary>
	    /// Remove old control from action panel, 
		/// add a new control to action panel, 
		/// and set focus on the control.
		/// </summary>
		/// <param name="eh">
		/// List of actions for the control in order of
		/// previous action, next action, etc. If the action is null
		/// then no action should be taken by the control.
		/// </param>
		private void SetActionPanel(Control uc, EventHandler[] eh) {
			SetActionPanel(uc);
			((FocusScreen)uc).SetActions(eh);
		}


		/// <summary>
		/// Event handler called when the form is opened.
		/// Bring the app into the foreground (especially important in the -mode usrmsg case).
		/// </summary>
		private void MainFrame_Load(object sender, EventArgs e) {
			// Tells Activated to call OnFirstRunResume on the first activation only, after the
			// window is really shown.
			this.bIsFirstShow = true;
			IntPtr hWnd = GetForegroundWindow();
			if (this.Handle != hWnd) {
				IntPtr thread_id = GetWindowThreadProcessId(hWnd, IntPtr.Zero);
				IntPtr thisdlg_thread_id = GetWindowThreadProcessId(this.Handle, IntPtr.Zero);
				// SetForegroundWindow is often refused for a thread that does not own the
				// foreground. Attaching input to the foreground thread first lets the call
				// succeed.
				if (thisdlg_thread_id != thread_id) {
					// needed to be able to set foreground window
					AttachThreadInput(thisdlg_thread_id, thread_id, 1);
					// Making the window topmost and then non-topmost raises it above other windows
					// without leaving it pinned on top.
					SetWindowPos(this.Handle, HWND_TOPMOST,   0, 0, 0, 0, SWP_NOMOVE | SWP_NOSIZE);
					SetWindowPos(this.Handle, HWND_NOTOPMOST, 0, 0, 0, 0, SWP_NOMOVE | SWP_NOSIZE);
					SetForegroundWindow(this.Handle);
					// The input link is always detached again, so the two threads do not keep
					// sharing focus and key state.
					AttachThreadInput(thisdlg_thread_id, thread_id, 0);
				}
				else {
					SetForegroundWindow(this.Handle);
				}
			}
		}
	
		private void MainFrame_Activated(object sender, EventArgs e) {
			// The search screen can lose focus while the window is in the background, so focus is
			// set again on every activation.
			if (CurrentControl is SearchProgress)
				SetFocusOnShowingScreen();
	      	if (bIsFirstShow) {
		    	bIsFirstShow = false;
		    	controller.OnFirstRunResume();
		  	}
		}

		/// <summary>
		/// When exit or cross icon are clicked exits program.
		/// </summary>
		protected override void OnClosing(System.ComponentModel.CancelEventArgs e) {
			// The process exits here instead of returning, so the app shuts down even when other
			// threads are still running.
			if (controller.AskBeforeClosing()) {
				logger.Info("User wanted to close Thin Installer.");
				controller.Sdk.ShutDownApplication();
				base.OnClosing(e);
				System.Environment.Exit(Rendavan.CommandLine.CommandLineParameters.AppReturnCode);
			} 
			else if (MainFrame.systemShutdown) {
				logger.Info("QueryEndSession: this is a log off, shutdown, or reboot.");
				controller.Sdk.ShutDownApplication();
				base.OnClosing(e);
				System.Environment.Exit(Rendavan.CommandLine.CommandLineParameters.AppReturnCode);
			}
			else {
				// If the user declines and this is not a shutdown, the close is cancelled and the
				// window stays open.
				e.Cancel = true;
			}
		}

		protected override void WndProc(ref Message m) {
			// The flag is static and never reset, so after a cancelled shutdown later closes still
			// skip the question.
			if (m.Msg == WM_QUERYENDSESSION)
				systemShutdown = true;

			// Call default WndProc method	   
			base.WndProc(ref m);
		}

		protected override void OnKeyDown(KeyEventArgs e) {
			// Ctrl+E only arrives here because KeyPreview is set in AdjustComponent.
			if(e.Control && e.KeyCode.Equals(Keys.E)) {
				logger.Info("Shortcut used. Closing...");
				this.Close();
			}

			base.OnKeyDown (e);
		}

		public void SetPauseAndResumeMode() {
			this.pauseAndResumeMode = true;
		}

		public void SetScreen(string screen, EventHandler[] eh) {
		  	// Set before the branch so every screen has a title. The welcome branch then clears
		  	// it.
		  	masthead.Text = ResourceManager.GetString(screen, new string[0]);
	      	if (screen.Equals(ScreenNames.WELCOME)) {
				logger.Info("Loading Welcome screen on Action pane.");
				masthead.Text ="";
				SetActionPanel(new Welcome(), eh);
	      	} else if (screen.Equals(ScreenNames.SEARCH_PROGRESS)) {
				logger.Info("Loading Search screen on Action pane.");
				SearchProgress sp = new SearchProgress();
				sp.ProgressThread = controller.ProgressThread;
				SetActionPanel(sp, eh);
				sp.Start();
	      	} else if (screen.Equals(ScreenNames.PICK_LIST)) {
				// Coming back from the review screen keeps the choices already made there, instead
				// of rebuilding the list from the search result.
				if (!(CurrentControl is ReviewUpdates)) {
					logger.Info("Loading Pick List screen on Action pane.");
					picklist = new PickList(controller.PickListUpdates, controller.UpdateEvents);
				}
				else {
					logger.Info("Loading Pick List screen on Action pane.");
					picklist = new PickList(reviewupdates.AllUpdateDetails, controller.UpdateEvents);
				}
				SetActionPanel(picklist, eh);
	      	} else if (screen.Equals(ScreenNames.REVIEW_UPDATES)) {
				logger.Info("Loading Review screen on Action pane.");
				// Requires that the pick list screen was shown first; otherwise picklist is null
				// here.
				reviewupdates = new ReviewUpdates(picklist.CriticalDetails, picklist.RecommendedDetails, picklist.OptionalDetails);
				SetActionPanel(reviewupdates, eh);
	      	} else if (screen.Equals(ScreenNames.INSTALL_PROGRESS)) {
				logger.Info("Loading Install screen on Action pane.");
				if (pauseAndResumeMode) {
					pauseAndResumeMode = false;
				}
				InstallProgress ip = new InstallProgress();
				ip.ProgressThread = controller.ProgressThread;
				SetActionPanel(ip, eh);
				ip.Start();
	      	} else if (screen.Equals(ScreenNames.UP_TO_DATE)) {
				logger.Info("Loading Up2Date screen on Action pane.");
				SetActionPanel(new UpToDate(), eh);
	      	} else if (screen.Equals(ScreenNames.RESULTS)) {
				// This branch logs after the panel switch, unlike the other branches.
				SetActionPanel(new Results(controller.Model.InstallationSummary), eh);
				logger.Info("Loading Results screen on Action pane.");
	      	}
	  	}	
	
	  	/// <summary>
	    /// Sets GUIController
	    /// </summary>
	    /// <param name="c">GUIController</param>
	    public void SetController( GUIController c ){
	      	controller = c;
	  	}
		
	  	/// <summary>
		/// Sets focus on showing screen
	   	/// </summary>
		public void SetFocusOnShowingScreen() {
			try {
				((FocusScreen)this.currentcontrol).SetFocusScreen();
			}
		  	catch(Exception) {
				// Any failure is ignored, including when no screen is shown yet or the screen does
				// not implement FocusScreen.
				logger.Finest("Error trying to set the focus on the current screen. No problem.");
			}
	  	}
	
		/// <summary>
		/// Disable To show Application window
		/// </summary>
		public void DisableShowFlag() {
		  	bIsFirstShow = false;
		}
	}
}
