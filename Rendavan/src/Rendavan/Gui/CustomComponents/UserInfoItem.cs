using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using Rendavan.Gui.Util;
using Rendavan.Util.Log;

namespace Rendavan.Gui.CustomComponents {
	/// <summary>
	/// This class is a custom Panel class that defines a way to display a name/value pair
	/// </summary>
	public class UserInfoItem : Panel {

		// Logger
		private RendavanLogger logger = RendavanLogger.Instance;
		
		// Text of step name
		private SULabel descriptiontext;
		// Text of its status
		private SULabel itemtext;
		
		/// <summary>
		/// Constructor for the <c>UserInfoItem</c> class. It sets everything up. 
		/// </summary>
		public UserInfoItem() : base () {

			logger.Fine("Creating UserInfoItem");
			
			// The child labels must exist before AdjustComponent hooks SizeChanged, since
			// AdjustSize reads both of them.
			InitializeComponent();
			AdjustComponent();

		}

		/// <summary>
		/// Sets up all of the initial values for this component, as well as arranging the items and doing any other
		/// initializations that may be required
		/// </summary>
		private void InitializeComponent() {

			this.itemtext = new SULabel();
			this.descriptiontext = new SULabel();
			this.SuspendLayout();

			//
			// itemtext
			// 
			this.itemtext.Dock = System.Windows.Forms.DockStyle.Left;
			this.itemtext.Location = new System.Drawing.Point(0, 0);
			this.itemtext.Name = "itemtext";
			this.itemtext.Size = new System.Drawing.Size(285, 30);
			this.itemtext.TabIndex = 0;
			this.itemtext.Text = "ItemText";
			this.itemtext.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			//
			// descriptiontext
			// 
			this.descriptiontext.Dock = System.Windows.Forms.DockStyle.Right;
			this.descriptiontext.Location = new System.Drawing.Point(250, 0);
			this.descriptiontext.Name = "descriptiontext";
			this.descriptiontext.Size = new System.Drawing.Size(200, 30);
			this.descriptiontext.TabIndex = 1;
			this.descriptiontext.Text = "DescriptionText";
			this.descriptiontext.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			//
			// Status
			//
			this.BackColor = System.Drawing.SystemColors.Window;
			this.Controls.Add(this.descriptiontext);
			this.Controls.Add(this.itemtext);
			this.Name = "Step";
			this.Size = new Size(450, 30);
			
			this.ResumeLayout(false);

		}

		[
			Category("Morgan Custom Properties"),
			Description("Sets this step's text."),
			DefaultValue("ItemText")
		]
		/// <summary>
		/// Sets the text of this step
		/// </summary>
		public override string Text {
			get { return itemtext.Text; }
			set { itemtext.Text = value; }
		}

		[
			Category("Morgan Custom Properties"),
			Description("Sets this step's status text."),
			DefaultValue("DescriptionText")
		]
		/// <summary>
		/// Sets the status text of this step
		/// </summary>
		public string DescriptionText {
			get { return descriptiontext.Text; }
			set { descriptiontext.Text = value; }
			
		}

		// Bold?
		private bool bold = false;

		[
			Category("Morgan Custom Properties"),
			Description("Sets whether this component's text should be displayed bold or not."),
			DefaultValue(false)
		]
		/// <summary>
		/// Sets the bold value of this property 
		/// </summary>
		public bool Bold {
			get { return bold; }
			set { 
				// The flag is stored before the fonts change so the getter matches what is shown.
				bold = value; 
				if (bold) {
					itemtext.Font = Tools.BoldFont;
					descriptiontext.Font = Tools.BoldFont;
				} else {
					itemtext.Font = Tools.PlainFont;
					descriptiontext.Font = Tools.PlainFont;
				}
			}
		}

		[
			Category("Morgan Custom Properties"),
			Description("Sets whether this component's status should be displayed bold or not."),
			DefaultValue(false)
		]
		/// <summary>
		/// Sets the bold attribute of the status text
		/// </summary>
		public bool BoldStatus {
			// There is only a setter, and it restyles the description alone, so a later Bold
			// assignment overrides it.
			set {
				if (value)
					descriptiontext.Font = Tools.BoldFont;
				else
					descriptiontext.Font = Tools.PlainFont;
			}
		}

		/// <summary>
		/// If anyone tries to set the font, set both the items' and the status' fonts to the same
		/// thing
		/// </summary>
		public override Font Font {
			// Font reports the label's font even after BoldStatus has given the description a
			// different one.
			get { return itemtext.Font; }
			set { 
				itemtext.Font = value; 
				descriptiontext.Font = value;
			}
		}

		[
			Category("Morgan Custom Properties"),
			Description("Gets this step's width in pixels")
		]
		/// <summary>
		/// Gets this step's width in pixels
		/// </summary>
		public int StepWidth {
			get {
				// This is the label's current width, which AdjustSize changes whenever the row is
				// resized.
				return itemtext.Width;
			}
		}

		[
			Category("Morgan Custom Properties"),
			Description("Gets this status' width in pixels")
		]
		/// <summary>
		/// Gets this status' width in pixels
		/// </summary>
		public int StatusWidth {
			get {
				return descriptiontext.Width;
			}
		}

		/// <summary>
		/// Sets up all of the initial behavior characteristics of our user component
		/// </summary>
		private void AdjustComponent() {

			logger.Fine("Adjusting UserInfoItem");

			// When our size is changed, handle it
			this.SizeChanged += new EventHandler(this.AdjustSize);

			// The panel itself takes no tab stop, so keyboard focus passes straight to its
			// children.
			this.TabStop = false;

		}

		/// <summary>
		/// When we are resized, evenly space our items
		/// </summary>
		/// <param name="sender">The sender argument, not used</param>
		/// <param name="args">The sizing arguments, not used</param>
		private void AdjustSize(object sender, EventArgs args) {

			// Splits the width at three fifths with integer division: a 450 pixel row gives 90 * 3
			// = 270, so the label gets 255 pixels and the description starts at 270.
			int partition = (this.Size.Width / 5) * 3;
			// Fifteen pixels are left between the label and the description so their text does not
			// touch.
			itemtext.Size = new Size(partition - 15, itemtext.Size.Height);
			descriptiontext.Location = new Point(partition, 0);
			// The description width is two thirds of the partition, so the same 450 pixel row
			// gives 180 pixels and ends at 450.
			descriptiontext.Size = new Size((partition / 3) * 2, descriptiontext.Size.Height);

		}

	}

} // namespace CustomComponents
