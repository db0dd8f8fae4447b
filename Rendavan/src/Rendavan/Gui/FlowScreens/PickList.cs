/*
 * Shows a screen where the user picks updates, sorted by severity into three tabs, and keeps
 * co-requisite updates checked or unchecked together. Either constructor stores its input, builds
 * the controls, wires the tab callbacks in AdjustComponent and fills the tabs in SetUpdates. Each
 * tab calls back into DiskCheck after selection changes, CoreqUpdatesCheck when a checkbox
 * toggles, and OnCheckAllUpdates after a check-all or uncheck-all. CanUncheckUpdate adds names to
 * two shared lists, which OnCheckAllUpdates shows in one warning and then clears. SetActions must
 * be called to give the Next and Cancel handlers, and DiskCheck later invokes the Cancel handler
 * once every tab is empty.
 */
using System;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using System.Collections;
using Rendavan.Util.Log;
using Rendavan.Nls;
using Rendavan.Gui.CustomComponents;
using Rendavan.Beans;
using Rendavan.Gui.Util;

namespace Rendavan.Gui.FlowScreens
{
	/// <summary>
	/// Implements FocusScreen through SetFocusScreen, which picks the tab and button that get focus
	/// when the screen is shown.
	/// </summary>
	public class PickList : Panel, FocusScreen
	{
		private SULabel heading;
		private TabPage criticaltab;
		private Tab tab1;
		private TabPage recommendedtab;
		private Tab tab2;
		private Tab tab3;
		private TabPage optionaltab;
		private SULabel disksize;
		/// <summary>
		/// Holds the input of the Update[] constructor; the other constructor fills updatedetails
		/// instead, so only one of the two is set.
		/// </summary>
		private Update [] updatearray;
		private UpdateDetails [] updatedetails;
		/// <summary>
		/// Set to the Cancel handler by SetActions; DiskCheck invokes it when no updates are left
		/// in any tab.
		/// </summary>
		private EventHandler emptypicklist = null;
		private ImageList imageList1;
		private PictureBox pictureBox1;
		private SUReadOnlyRichTextBox richTextBox1;
		private SUButton next;
		private SUButton cancel;
		private SUTabControl tabcontrol;
		private readonly RendavanLogger logger = RendavanLogger.Instance;

		/// <summary>
		/// The caller's handlers are copied, RemoveCoreqs is appended as the last entry, and the
		/// full array goes to every tab. eh must have at least three entries, because eh[2] is kept
		/// as showurl.
		/// </summary>
		public PickList(Update[] ud, EventHandler[] eh)
		{
			updatearray = ud;
			InitializeComponent();
			AdjustComponent();
			ArrayList temp = new ArrayList(eh);
			temp.Add(new EventHandler(RemoveCoreqs));
			showurl = eh[2];
			SetUpdateActions((EventHandler[])temp.ToArray(typeof(EventHandler)));
			SetUpdates(false);
		}

		/// <summary>
		/// IsReviewUpdates is true only while SetUpdates(true) fills the tabs from the
		/// UpdateDetails input.
		/// </summary>
		public PickList(UpdateDetails[] ud, EventHandler[] eh)
		{
			updatedetails = ud;
			InitializeComponent();
			AdjustComponent();
			ArrayList temp = new ArrayList(eh);
			temp.Add(new EventHandler(RemoveCoreqs));
			SetUpdateActions((EventHandler[])temp.ToArray(typeof(EventHandler)));
			IsReviewUpdates = true;
			SetUpdates(true);
			IsReviewUpdates = false;
		}

		/// <summary>
		/// Sets the initial layout and placeholder texts. SetNLSTexts then replaces the texts with
		/// resource strings, and ArrangeItems moves the controls on every resize. Layout stays
		/// suspended until all children are added.
		/// </summary>
		private void InitializeComponent()
		{
            disksize = new Rendavan.Gui.CustomComponents.SULabel();
            this.criticaltab = new System.Windows.Forms.TabPage();
            this.tab1 = new Rendavan.Gui.CustomComponents.Tab();
            this.recommendedtab = new System.Windows.Forms.TabPage();
            this.tab2 = new Rendavan.Gui.CustomComponents.Tab();
            this.tab3 = new Rendavan.Gui.CustomComponents.Tab();
            this.optionaltab = new System.Windows.Forms.TabPage();            
            this.cancel = new Rendavan.Gui.CustomComponents.SUButton();
            this.tabcontrol = new Rendavan.Gui.CustomComponents.SUTabControl();
            this.next = new Rendavan.Gui.CustomComponents.SUButton();            
            heading = new Rendavan.Gui.CustomComponents.SULabel();
            this.imageList1 = new System.Windows.Forms.ImageList();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            richTextBox1 = new Rendavan.Gui.CustomComponents.SUReadOnlyRichTextBox();
            this.criticaltab.SuspendLayout();
            this.recommendedtab.SuspendLayout();
            this.optionaltab.SuspendLayout();
            this.tabcontrol.SuspendLayout();
            this.SuspendLayout();
            // 
            // disksize
            // 
            this.disksize.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.disksize.AutoSize = true;
            this.disksize.Location = new System.Drawing.Point(21, 374);
            this.disksize.Name = "disksize";
            this.disksize.Size = new System.Drawing.Size(174, 17);
            this.disksize.TabIndex = 2;
            this.disksize.Text = "Total selected: 0 updates, 0 Bytes";
            // 
            // criticaltab
            // 
            this.criticaltab.Controls.Add(this.tab1);
            this.criticaltab.Location = new System.Drawing.Point(4, 22);
            this.criticaltab.Name = "criticaltab";
            this.criticaltab.Size = new System.Drawing.Size(467, 262);
            this.criticaltab.TabIndex = 0;
            this.criticaltab.Text = "Critical Updates (0)";
            // 
            // tab1
            // 
            this.tab1.BackColor = System.Drawing.SystemColors.Window;
            this.tab1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tab1.Location = new System.Drawing.Point(0, 0);
            this.tab1.Name = "tab1";
            this.tab1.Size = new System.Drawing.Size(467, 262);
            this.tab1.TabIndex = 0;
            this.tab1.TabName = "?????";
            // 
            // recommendedtab
            // 
            this.recommendedtab.Controls.Add(this.tab2);
            this.recommendedtab.Location = new System.Drawing.Point(4, 22);
            this.recommendedtab.Name = "recommendedtab";
            this.recommendedtab.Size = new System.Drawing.Size(467, 300);
            this.recommendedtab.TabIndex = 1;
            this.recommendedtab.Text = "Recommended Updates (0)";
            // 
            // tab2
            // 
            this.tab2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tab2.Location = new System.Drawing.Point(0, 0);
            this.tab2.Name = "tab2";
            this.tab2.Size = new System.Drawing.Size(467, 300);
            this.tab2.TabIndex = 0;
            this.tab2.TabName = "?????";
            // 
            // tab3
            // 
            this.tab3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tab3.Location = new System.Drawing.Point(0, 0);
            this.tab3.Name = "tab3";
            this.tab3.Size = new System.Drawing.Size(467, 300);
            this.tab3.TabIndex = 0;
            this.tab3.TabName = "?????";
            // 
            // optionaltab
            // 
            this.optionaltab.Controls.Add(this.tab3);
            this.optionaltab.Location = new System.Drawing.Point(4, 22);
            this.optionaltab.Name = "optionaltab";
            this.optionaltab.Size = new System.Drawing.Size(467, 300);
            this.optionaltab.TabIndex = 2;
            this.optionaltab.Text = "Optional Updates (0)";
            // 
            // cancel
            // 
            this.cancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.cancel.Location = new System.Drawing.Point(415, 369);
            this.cancel.Name = "cancel";            
            this.cancel.TabIndex = 5;
            this.cancel.Text = "Cancel";
            // 
            // tabcontrol
            // 
            this.tabcontrol.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Right | System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Bottom);
            this.tabcontrol.Controls.Add(this.criticaltab);
            this.tabcontrol.Controls.Add(this.recommendedtab);
            this.tabcontrol.Controls.Add(this.optionaltab);
            this.tabcontrol.HotTrack = true;
            this.tabcontrol.Location = new System.Drawing.Point(15, 72);
            this.tabcontrol.Multiline = false;
            this.tabcontrol.ImageList = this.imageList1; 
            this.tabcontrol.Name = "tabcontrol";
            this.tabcontrol.SelectedIndex = 0;
            this.tabcontrol.Size = new System.Drawing.Size(475, 288);
            this.tabcontrol.TabIndex = 3;
            // 
            // this.imageList1
            // 
            this.imageList1.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
            this.imageList1.ImageSize = new System.Drawing.Size(24, 14);
            this.imageList1.Images.Add(new Bitmap(ResourceManager.ExtraPadded));
            this.imageList1.TransparentColor = System.Drawing.Color.White;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image =  new Bitmap(ResourceManager.Extra);
            this.pictureBox1.Location = new System.Drawing.Point(22, 40);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(24, 12);
            this.pictureBox1.TabIndex = 8;   
            // 
            // richTextBox1
            // 

            this.richTextBox1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.richTextBox1.Cursor = System.Windows.Forms.Cursors.Default;
            this.richTextBox1.Font = System.Windows.Forms.SystemInformation.MenuFont;
            this.richTextBox1.ForeColor = System.Drawing.SystemColors.MenuText;
            this.richTextBox1.Location = new System.Drawing.Point(50, 40);
            this.richTextBox1.Name = "richTextBox1";
            this.richTextBox1.Size = new System.Drawing.Size(434, 17);
            this.richTextBox1.TabIndex = 9;
            this.richTextBox1.Text = "Extras";

            // 
            // next
            // 
            this.next.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
            this.next.Location = new System.Drawing.Point(334, 369);
            this.next.Name = "next";            
            this.next.TabIndex = 4;
            this.next.Text = "Next >";
            // 
            // heading
            // 
            this.heading.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.heading.Location = new System.Drawing.Point(21, 40);
            this.heading.Name = "heading";            
            this.heading.Size = new System.Drawing.Size(463, 17);
            this.heading.TabIndex = 7;
            this.heading.Text = "Select the Updates to install and then click Next to review your choices.";
            // 
            // PickList
            // 
            this.BackColor = SystemColors.Window;
            this.Controls.Add(this.heading);
            this.Controls.Add(this.cancel);
            this.Controls.Add(this.next);
            this.Controls.Add(disksize);
            this.Controls.Add(this.tabcontrol);
            this.Name = "PickList";
            this.Size = new System.Drawing.Size(505, 404);
            this.criticaltab.ResumeLayout(false);
            this.recommendedtab.ResumeLayout(false);
            this.optionaltab.ResumeLayout(false);
            this.tabcontrol.ResumeLayout(false);
            this.ResumeLayout(false);                         
        }

        /// <summary>
        /// Each get builds a new list with the panels of tab1, then tab2, then tab3. Any loop that
        /// reads this property rebuilds the list on every access.
        /// </summary>
        private ArrayList AllUpdatePanels
        {
            get
            {
                _updatePanels = new ArrayList();
                _updatePanels.AddRange(tab1.UpdatesList);
                _updatePanels.AddRange(tab2.UpdatesList);
                _updatePanels.AddRange(tab3.UpdatesList);
                return _updatePanels;
            }
        }

        public UpdateDetails[] CriticalDetails
        {
            get
            {
                return tab1.UpdateDetails;
            }
        }
        public UpdateDetails[] RecommendedDetails
        {
            get
            {
                return tab2.UpdateDetails;
            }

        }
        public UpdateDetails[] OptionalDetails
        {
            get
            {
                return tab3.UpdateDetails;
            }

        }

        private ArrayList _updatePanels;

        /// <summary>
        /// Adds the disk space needed by the three tabs; DownloadSize below sums the download size
        /// the same way.
        /// </summary>
        public long DiskSpaceNeeded
        {
            get
            {
                return tab1.DiskSpaceNeeded + tab2.DiskSpaceNeeded + tab3.DiskSpaceNeeded;
            }
        }

        public long DownloadSize
        {
            get
            {
                return tab1.DownloadSize + tab2.DownloadSize + tab3.DownloadSize;
            }
        }

        /// <summary>
        /// Next starts disabled and is enabled only when DiskCheck or SetUpdates finds at least one
        /// checked update. All three tabs share the same disk, co-requisite and check-all
        /// callbacks, so selection changes in any tab update this panel.
        /// </summary>
        private void AdjustComponent()
        {
            SetNLSTexts();
            next.Enabled = false;
            tab1.SetDiskHandler(new EventHandler(DiskCheck));
            tab2.SetDiskHandler(new EventHandler(DiskCheck));
            tab3.SetDiskHandler(new EventHandler(DiskCheck));
            tab1.SetCoreqCheckHandler(new EventHandler(CoreqUpdatesCheck));
            tab2.SetCoreqCheckHandler(new EventHandler(CoreqUpdatesCheck));
            tab3.SetCoreqCheckHandler(new EventHandler(CoreqUpdatesCheck));
            tab1.SetCheckAllHandler(new EventHandler(OnCheckAllUpdates));
            tab2.SetCheckAllHandler(new EventHandler(OnCheckAllUpdates));
            tab3.SetCheckAllHandler(new EventHandler(OnCheckAllUpdates));
            next.Size = Tools.GetLineSize(next);
            cancel.Size = Tools.GetLineSize(cancel);
            Resize += new EventHandler(PickList_Resize);

        }

        /// <summary>
        /// The tabs get resource keys, not resolved text, as TabName. The tab page captions are
        /// copied from TabName in DiskCheck and SetUpdates.
        /// </summary>
        void SetNLSTexts()
        {
            heading.Text = ResourceManager.GetString("PICK_LIST_HEADING_TEXT");
            tab1.TabName = "CRITICAL_TAB_TEXT";
            tab2.TabName = "RECOMMENDED_TAB_TEXT";
            tab3.TabName = "OPTIONAL_TAB_TEXT";
            next.Text = ResourceManager.GetString("NEXT_TEXT");
            cancel.Text = ResourceManager.GetString("CANCEL_TEXT");
            disksize.Text = ResourceManager.GetString("SELECTED_UPDATES_TEXT", new string[] { "0", Tools.GetByteSize(0) });
        }

        /// <summary>
        /// The heading starts at y=15 and the tab control fills the space below it, leaving 30
        /// pixels plus the button height at the bottom. The buttons are right-aligned: with Width
        /// 505 and 75-pixel buttons, xx=505-150-30=325, Cancel sits at 410 and ends at 485, leaving
        /// a 20-pixel right margin.
        /// </summary>
        private void ArrangeItems()
        {
            int yy;
            int xx;
            yy = 15;
            heading.Width = Width - 41;
            yy += Tools.ArrangeItem(heading, yy, 5);

            tabcontrol.Location = new System.Drawing.Point(15, yy);
            tabcontrol.Size = new System.Drawing.Size(Width - 30, Height - yy - 30 - next.Height);


            xx = Width - cancel.Width - next.Width - 30;
            yy = Height - cancel.Height - 20;

            disksize.Location = new System.Drawing.Point(21, yy);
            next.Location = new System.Drawing.Point(xx, yy);
            cancel.Location = new System.Drawing.Point(xx + next.Width + 10, yy);
        }


        private void PickList_Resize(object sender, EventArgs e)
        {
            ArrangeItems();
        }


        /// <summary>
        /// Selects the first tab that has valid updates. Next gets focus only when the critical tab
        /// is chosen, otherwise Cancel does. If no tab has valid updates, neither the selection nor
        /// the focus changes.
        /// </summary>
        public void SetFocusScreen()
        {
            if (tab1.ValidUpdatesCount > 0)
            {
                tabcontrol.SelectedIndex = 0;
                next.Focus();
            }
            else
                if (tab2.ValidUpdatesCount > 0)
            {
                tabcontrol.SelectedIndex = 1;
                cancel.Focus();
            }
            else
                    if (tab3.ValidUpdatesCount > 0)
            {
                tabcontrol.SelectedIndex = 2;
                cancel.Focus();
            }

        }

        /// <summary>
        /// eh needs at least two entries: eh[0] handles Next and eh[1] handles Cancel. eh[1] is
        /// also kept as emptypicklist.
        /// </summary>
        public void SetActions(EventHandler[] eh)
        {
            next.Click += eh[0];
            cancel.Click += eh[1];
            emptypicklist = eh[1];
        }

        /// <summary>
        /// Recounts the checked updates and their total size across all tabs, for example 2 + 0 + 1
        /// = 3 updates. Next is enabled only when the count is above zero. The captions are
        /// refreshed because TabName can carry a count that changes.
        /// </summary>
        void DiskCheck(object sender, EventArgs args)
        {
            int count = 0;
            long dsize = 0;
            count += tab1.UpdatesCheckedCount;
            count += tab2.UpdatesCheckedCount;
            count += tab3.UpdatesCheckedCount;

            dsize += tab1.UpdatesSize;
            dsize += tab2.UpdatesSize;
            dsize += tab3.UpdatesSize;

            disksize.Text = ResourceManager.GetString("SELECTED_UPDATES_TEXT", new string[] { count + "", Tools.GetByteSize(dsize) });
            if (count == 0)
                next.Enabled = false;
            else
                next.Enabled = true;

            criticaltab.Text = tab1.TabName;
            recommendedtab.Text = tab2.TabName;
            optionaltab.Text = tab3.TabName;

            // When all three tabs have no updates left, the emptypicklist handler (the Cancel
            // action) runs so that the flow can leave this screen.
            if ((tab1.UpdateDetails.Length + tab2.UpdateDetails.Length + tab3.UpdateDetails.Length) == 0)
                Invoke(emptypicklist);
        }

		/// <summary>
		/// Shows at most one warning for a whole uncheck-all, listing the blocked parent updates
		/// and the checked children that block them, as gathered by CanUncheckUpdate. The finally
		/// block empties both lists even if the message fails, so the next run starts clean.
		/// </summary>
		void OnCheckAllUpdates(object sender, EventArgs args)
		{
			try
			{
				if(CannotUncheckUpdatesChilds.Count>0)
				{
					string temp_parentUpdates=null;
					string temp_childUpdates=null;
					for(int i=0;i<CannotUncheckUpdates.Count;i++)
						temp_parentUpdates=temp_parentUpdates+"\n"+(string)CannotUncheckUpdates[i];
					for(int i=0;i<CannotUncheckUpdatesChilds.Count;i++)
						temp_childUpdates=temp_childUpdates+"\n"+(string)CannotUncheckUpdatesChilds[i];

					Messages.ShowStaticMessage(NlsResources.Instance.TranslatedStrings["CANNOT_UNCHECK_COREQ"]+"\n"+temp_parentUpdates+"\n\n"+NlsResources.Instance.TranslatedStrings["FIRST_UNCHECK_FOLLOWING_COREQ"]+"\n"+temp_childUpdates,"Thin Installer","",Messages.MessageType.WARNING,false);
				}
			}
			finally
			{
				CannotUncheckUpdates.Clear();
				CannotUncheckUpdatesChilds.Clear();
			}
		}

        /// <summary>
        /// Collects the panels of this update's co-requisites. When a co-requisite has no panel of
        /// its own (hidden packages are never added to a tab), its own co-requisites are searched
        /// in its place. For example, A needs hidden B, and B needs C: the result holds C's panel.
        /// </summary>
        private UpdatePanel[] FindParentPanel(Update up)
		{
            ArrayList parentUpdatePanels = new ArrayList();
            
            if (up.Detector.CoreqUpdates != null)
			{
				for (int i = 0; i < up.Detector.CoreqUpdates.Length; i++)
				{
                    UpdatePanel up1 = FindUpdatePanel(up.Detector.CoreqUpdates[i]);
                    if (up1 != null)
					{
                        parentUpdatePanels.Add(up1);
					}
                    else
                    {
                        UpdatePanel[] temp= FindParentPanel(up.Detector.CoreqUpdates[i]);
                        if (temp.Length > 0)
                        {                            
                            parentUpdatePanels.AddRange(temp);
                        }
                    }
				}
			}

            return parentUpdatePanels.ToArray(typeof(UpdatePanel)) as UpdatePanel[];
		}

        /// <summary>
        /// Works like FindParentPanel but follows ChildUpdates: a child without a panel is replaced
        /// by its own children's panels.
        /// </summary>
        private UpdatePanel[] FindChildPanel(Update up)
		{


            ArrayList childUpdatePanels = new ArrayList();


            if (up.Detector.ChildUpdates != null)
            {
                for (int i = 0; i < up.Detector.ChildUpdates.Length; i++)
                {
                    UpdatePanel up1 = FindUpdatePanel(up.Detector.ChildUpdates[i]);
                    if (up1 != null)
                    {
                        childUpdatePanels.Add(up1);
                    }
                    else
                    {
                        UpdatePanel[] temp = FindChildPanel(up.Detector.ChildUpdates[i]);
                        if (temp.Length > 0)
                        {
                            childUpdatePanels.AddRange(temp);
                        }
                    }
                }
            }
            return childUpdatePanels.ToArray(typeof(UpdatePanel)) as UpdatePanel[];
        }

        /// <summary>
        /// The sender is the panel's checkbox, whose Parent is the UpdatePanel. Checking an update
        /// also checks every co-requisite panel it needs. Unchecking goes through CanUncheckUpdate
        /// first, and the co-requisites are released only when that check allows it.
        /// </summary>
        void CoreqUpdatesCheck(object sender, EventArgs args)
		{

			UpdatePanel up = (UpdatePanel)((SUCheckBox)sender).Parent;
			if (up.Checked)
			{
				if ((up.Update.Detector !=null)&&(up.Update.Detector.CoreqUpdates != null) && (up.Update.Detector.CoreqUpdates.Length > 0))
				{
					UpdatePanel [] upArray = FindParentPanel(up.Update);
                    foreach (UpdatePanel upp in upArray)
					{
						upp.UpdateCheckState = CheckState.Checked;
					}
				}
			}
			else
			{
				if (CanUncheckUpdate(up))
                    UncheckCoreqUpdates(up);
			}
		}
        /// <summary>
        /// The Tab is two levels above the panel. During a tab's uncheck-all, a checked child in
        /// another tab blocks the uncheck: both names are queued for OnCheckAllUpdates and the
        /// panel is re-checked without a message. Children in the same tab are ignored here, since
        /// that tab is unchecking them too. Outside uncheck-all, any checked child blocks with an
        /// immediate warning and the panel is re-checked. Returns true when the update has no
        /// Detector.
        /// </summary>
        private bool CanUncheckUpdate(UpdatePanel upp)
        {
            Tab tab = (upp.Parent != null)?((Tab)(upp.Parent.Parent)):null;
            bool uncheck = true;
            if (upp.Update.Detector != null)
            {
                ArrayList checkedChildren = new ArrayList();
                UpdatePanel[] childArray = FindChildPanel(upp.Update);
                foreach (UpdatePanel up1 in childArray)
                {
                    if ((tab != null) && tab.isUncheckAll && (up1 != null) && (up1.Parent.Parent != tab) && up1.Checked)
                    {
                        uncheck = false;
                        CannotUncheckUpdatesChilds.Add(up1.Update.Title+" - "+ResourceManager.GetString("VERSION_TEXT", new string[] { up1.Update.Package.Version }));
                    }
                    else
                    {
                        if ((up1 != null) && up1.Checked)
                        {
                            checkedChildren.Add(up1.Update.Title+" - "+ResourceManager.GetString("VERSION_TEXT", new string[] { up1.Update.Package.Version }));
						}
                    }
                }


                if ((tab != null) && tab.isUncheckAll)
                {

                    if (!uncheck)
                    {
                        CannotUncheckUpdates.Add(upp.Update.Title+" - "+ResourceManager.GetString("VERSION_TEXT", new string[] { upp.Update.Package.Version }));

                        upp.UpdateCheckState = CheckState.Checked;
						
                    }
                }
                else
                {
                    if (checkedChildren.Count > 0)
                    {
                        upp.UpdateCheckState = CheckState.Checked;
                        string childNames = null;
                        for (int i = 0; i < checkedChildren.Count; i++)
                            childNames = childNames + "\n" + (string)checkedChildren[i];

                        Messages.ShowStaticMessage(NlsResources.Instance.TranslatedStrings["CANNOT_UNCHECK_COREQ"] + "\n" + NlsResources.Instance.TranslatedStrings["FIRST_UNCHECK_FOLLOWING_COREQ"] + "\n" + childNames, "Thin Installer", "", Messages.MessageType.WARNING, false);
                        uncheck = false;
                    }
                }
			}
            return uncheck;
        }
		/// <summary>
		/// Releases the co-requisites of a panel the user unchecked. During an uncheck-all, parents
		/// in the same tab are left alone. Any other parent is unchecked unless one of its children
		/// is still checked. For example, parent P has children X and Y: unchecking X while Y stays
		/// checked keeps P checked. The child scan runs only when a parent has more than one child
		/// panel.
		/// </summary>
		void UncheckCoreqUpdates(UpdatePanel upp)
		{
            Tab tab = (upp.Parent != null) ? ((Tab)(upp.Parent.Parent)) : null;
            if (upp.Update.Detector != null && upp.Update.Detector.CoreqUpdates != null && upp.Update.Detector.CoreqUpdates.Length > 0)
			{
                UpdatePanel[] parentArray = FindParentPanel(upp.Update);
                foreach (UpdatePanel up1 in parentArray)
				{
                    if (up1 != null)
                    {
                        if ((tab != null) && tab.isUncheckAll && tab == (Tab)(up1.Parent.Parent))
                        {

                        }
                        else
                        {
                            bool anothertrue = false;
                            UpdatePanel [] childarray = FindChildPanel(up1.UpdateDetails.Update);
                            if (childarray != null && childarray.Length > 1)
                            {
                                for (int i = 0; i < childarray.Length; i++)
                                {
                                    UpdatePanel childpanel = childarray[i];
                                    if (childpanel != null && childpanel.Checked)
                                        anothertrue = true;
                                }
                            }
                            if(!anothertrue)
                                up1.UpdateCheckState = CheckState.Unchecked;
                        }
					}
				}
			}
		}
		
        /// <summary>
        /// Finds a panel by reference equality with its Update, searching tab1, then tab2, then
        /// tab3. Returns null when the update is not shown, for example a hidden package.
        /// </summary>
        private UpdatePanel FindUpdatePanel(Update up)
		{
            for (int i = 0; i < AllUpdatePanels.Count; i++)
			{
                if (((UpdatePanel)AllUpdatePanels[i]).Update == up)
				{
                    return (UpdatePanel)AllUpdatePanels[i];
				}
			}

			return null;
		}

		/// <summary>
		/// All three tabs receive the same handler array, with RemoveCoreqs as the last entry.
		/// </summary>
		void SetUpdateActions(EventHandler[] eh)
		{
			tab1.SetActions(eh);
			tab2.SetActions(eh);
			tab3.SetActions(eh);
		}

		/// <summary>
		/// Skips hidden packages and places each update in a tab by severity type. Updates whose
		/// severity is not critical, recommended or optional are dropped. Each tab's CheckUpdate
		/// then runs, and Next is enabled if any tab ends up with a checked update.
		/// </summary>
		void SetUpdates(bool details)
		{
			if (details)
			{
				if (updatedetails != null)
				{
					foreach (UpdateDetails ud in updatedetails)
					{
						if (ud.Update.Package.Hide)
						{
							continue;
						}
						switch (ud.Update.Package.Severity.Type)
						{
							case (int)SeverityConstants.Type.CRITICAL:
								tab1.AddUpdate(ud);
								break;
							case (int)SeverityConstants.Type.RECOMMENDED:
								tab2.AddUpdate(ud);
								break;
							case (int)SeverityConstants.Type.OPTIONAL:
								tab3.AddUpdate(ud);
								break;
							default:
								break;
						}
					}
				}
			}
			else
			{
				if (updatearray != null)
				{
					foreach (Update u in updatearray)
					{
						if (u.Package.Hide)
						{
							continue;
						}
						switch (u.Package.Severity.Type)
						{
							case (int)SeverityConstants.Type.CRITICAL:
								tab1.AddUpdate(u);
								break;
							case (int)SeverityConstants.Type.RECOMMENDED:
								tab2.AddUpdate(u);
								break;
							case (int)SeverityConstants.Type.OPTIONAL:
								tab3.AddUpdate(u);
								break;
							default:
								break;
						}
					}
				}
			}

			tab1.CheckUpdate(this, EventArgs.Empty);
			tab2.CheckUpdate(this, EventArgs.Empty);
			tab3.CheckUpdate(this, EventArgs.Empty);

			if (tab1.UpdatesCheckedCount > 0 || tab2.UpdatesCheckedCount > 0 || tab3.UpdatesCheckedCount > 0)
                next.Enabled = true;
			
            criticaltab.Text = tab1.TabName;
			recommendedtab.Text = tab2.TabName;
			optionaltab.Text = tab3.TabName;
		}
		
		void RemoveCoreqs(object sender, EventArgs args)
		{
		}

        private void RemoveDependentPackages(Update up)
		{
			Update[] updatearray = up.Detector.ChildUpdates;
			if (updatearray != null && updatearray.Length > 0)
			{
				for (int j = 0; j < updatearray.Length; j++)
				{
					UpdatePanel up1 = FindUpdatePanel(updatearray[j]);
					
					RemoveDependentPackages(updatearray[j]);
				}
			}
		}
		/// <summary>
		/// Holds the caller's third handler, taken in the Update[] constructor.
		/// </summary>
		EventHandler showurl;
        /// <summary>
        /// Both lists are filled by CanUncheckUpdate during an uncheck-all, then read and cleared
        /// by OnCheckAllUpdates.
        /// </summary>
        ArrayList CannotUncheckUpdates = new ArrayList();
        ArrayList CannotUncheckUpdatesChilds = new ArrayList();
        bool IsReviewUpdates = false;
	}
}
