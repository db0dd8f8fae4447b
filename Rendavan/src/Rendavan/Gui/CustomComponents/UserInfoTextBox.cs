using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using Rendavan.Gui.Util;
using Rendavan.Util.Log;

namespace Rendavan.Gui.CustomComponents {
	/// <summary>
	/// This class is a custom Panel class that displays a label next to an editable text box
	/// </summary>
	public class UserInfoTextBox : Panel {

		// Logger
		private RendavanLogger logger = RendavanLogger.Instance;
		
		// Text of step name
		private SULabel descriptionText;
		// Text of its status
		private SUTextBox mtmTextBox;
		
		/// <summary>
		/// Constructor for the <c>UserInfoTextBox</c> class. It sets everything up. 
		/// </summary>
		public UserInfoTextBox() : base () {

			logger.Fine("Creating UserInfoTextBox");
			
			// Both children are created before AdjustComponent attaches the resize handler that
			// uses them.
			InitializeComponent();
			AdjustComponent();

		}

		/// <summary>
		/// Sets up all of the initial values for this component, as well as arranging the items and doing any other
		/// initializations that may be required
		/// </summary>
		private void InitializeComponent() {

			this.descriptionText = new SULabel();
			this.mtmTextBox = new SUTextBox();
			this.SuspendLayout();

			//
			// descriptionText
			// 
			this.descriptionText.Dock = System.Windows.Forms.DockStyle.Left;
			this.descriptionText.Location = new System.Drawing.Point(0, 0);
			this.descriptionText.Name = "itemtext";
			this.descriptionText.Size = new System.Drawing.Size(285, 30);
			this.descriptionText.TabIndex = 0;
			this.descriptionText.Text = "DescriptionText";
			this.descriptionText.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			//
			// mtmTextBox
			// 
			this.mtmTextBox.Dock = System.Windows.Forms.DockStyle.Right;
			this.mtmTextBox.Location = new System.Drawing.Point(250, 0);
			this.mtmTextBox.Name = "mtmTextBox";
			this.mtmTextBox.Size = new System.Drawing.Size(200, 30);
			this.mtmTextBox.TabIndex = 1;
			this.mtmTextBox.Text = "Mtm Text Box";
			this.mtmTextBox.TextAlign = HorizontalAlignment.Left;
			//
			// Status
			//
			this.BackColor = System.Drawing.SystemColors.Window;
			this.Controls.Add(this.descriptionText);
			this.Controls.Add(this.mtmTextBox);
			this.Name = "Step";
			this.Size = new Size(450, 30);
			
			this.ResumeLayout(false);

		}


		[
			Category("Quinn Custom Properties"),
			Description("Sets this step's text."),
			DefaultValue("DescriptionText")
		]
		/// <summary>
		/// Sets the text of this step
		/// </summary>
		public override string Text {
			get { return descriptionText.Text; }
			set { descriptionText.Text = value; }
		}

		[
			Category("Quinn Custom Properties"),
			Description("Sets this step's status text."),
			DefaultValue("Mtm Text Box")
		]
		/// <summary>
		/// Sets the status text of this step
		/// </summary>
		public string MTMText {
			get { return mtmTextBox.Text; }
			set { mtmTextBox.Text = value; }
			
		}

		// Bold?
		private bool bold = false;

		[
			Category("Quinn Custom Properties"),
			Description("Sets whether this component's text should be displayed bold or not."),
			DefaultValue(false)
		]
		/// <summary>
		/// Sets the bold value of this property 
		/// </summary>
		public bool Bold {
			get { return bold; }
			set { 
				bold = value; 
				// Only the label's font changes here, and the text box keeps its own.
				if (bold)
					descriptionText.Font = Tools.BoldFont;
				else
					descriptionText.Font = Tools.PlainFont;
			}
		}
		[
			Category("Quinn Custom Properties"),
			Description("Sets whether this component's status should be displayed bold or not."),
			DefaultValue(false)
		]
		/// <summary>
		/// Sets the bold attribute of the status text
		/// </summary>
		public bool BoldStatus {
			set {
				// Only the text box's font changes here, and the label keeps the one Bold gave it.
				if (value)
					mtmTextBox.Font = Tools.BoldFont;
				else
					mtmTextBox.Font = Tools.PlainFont;
			}
		}

		/// <summary>
		/// If anyone tries to set the font, set both the items' and the status' fonts to the same
		/// thing
		/// </summary>
		public override Font Font {
			// The font reported is the label's, even when a bold setting has made it differ from
			// the text box.
			get { return descriptionText.Font; }
			set { 
				descriptionText.Font = value; 
				mtmTextBox.Font = value;
			}
		}

		[
			Category("Quinn Custom Properties"),
			Description("Gets this step's width in pixels"),
		]
		/// <summary>
		/// Gets this step's width in pixels
		/// </summary>
		public int StepWidth {
			get {
				return descriptionText.Width;
			}
		}

		[
			Category("Quinn Custom Properties"),
			Description("Gets this status' width in pixels"),
		]
		/// <summary>
		/// Gets this status' width in pixels
		/// </summary>
		public int StatusWidth {
			get {
				return mtmTextBox.Width;
			}
		}

		[
			Category("Quinn Custom Properties"),
			Description("Gets a reference to the text box"),
		]
		/// <summary>
		/// Gets a reference to the text box
		/// </summary>
		public TextBox SUTextBox {
			get {
				// Callers get the live text box, so changes they make to it bypass this panel's
				// properties.
				return mtmTextBox;
			}
		}
		
		/// <summary>
		/// Sets up all of the initial behavior characteristics of our user component
		/// </summary>
		private void AdjustComponent() {
			
			this.logger.Fine("Adjusting UserInfoItem");
			
			// When our size is changed, handle it
			this.SizeChanged += new EventHandler(this.AdjustSize);
			
			// Tab focus goes to the text box and never to the surrounding panel.
			this.TabStop = false;

		}
		
		/// <summary>
		/// When we are resized, evenly space our items
		/// </summary>
		/// <param name="sender">The sender argument, not used</param>
		/// <param name="args">The sizing arguments, not used</param>
		private void AdjustSize(object sender, EventArgs args) {
			
			// Three fifths of the width with integer division: a 450 pixel row gives partition
			// 270, a 255 pixel label and a text box starting at 270.
			int partition = (this.Size.Width / 5) * 3;
			// Fifteen pixels are kept between the label and the text box.
			descriptionText.Size = new Size(partition - 15, descriptionText.Size.Height);
			mtmTextBox.Location = new Point(partition, 0);
			// The text box width is two thirds of the partition, 180 pixels in a 450 pixel row, so
			// its right edge meets the row's edge.
			mtmTextBox.Size = new Size((partition / 3) * 2, mtmTextBox.Size.Height);

		}

	}
	
} // namespace CustomComponents
