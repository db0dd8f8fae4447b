using System;
using System.Windows.Forms;
using System.Drawing;
using Rendavan.Gui.CustomComponents;
using Rendavan.Gui.Util;
using Rendavan.Util.Log;

namespace Rendavan.Gui.FlowScreens {
	/// <summary>
	/// Panel that displays a single message, e.g. when there is nothing to show.
	/// </summary>
	public class EmptyPanel : Panel, FocusScreen {
		private Rendavan.Gui.CustomComponents.SULabel message;
		private RendavanLogger logger = RendavanLogger.Instance;

		public EmptyPanel() {
			InitializeComponent();
			AdjustComponent();
		}
		public EmptyPanel(String text) {
			InitializeComponent();
			// The caller's message replaces the default text before AdjustComponent applies the
			// font and first layout.
			this.message.Text = text;
			AdjustComponent();
		}

		/// <summary>
		/// Initializes all the components for the screen.
		/// </summary>
		private void InitializeComponent() {
			this.message = new Rendavan.Gui.CustomComponents.SULabel();
			this.SuspendLayout();

			// message
			this.message.Location = new System.Drawing.Point(21, 25);
			this.message.Name = "message";
			this.message.Size = new System.Drawing.Size(408, 23);
			this.message.TabIndex = 0;
			this.message.Text = "There is no installation history to view.";

			//
			// EmptyPanel
			//
			this.BackColor = System.Drawing.SystemColors.Window;
			this.Controls.Add(this.message);
			this.Name = "Rendavan";
			this.Size = new System.Drawing.Size(505, 404);
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Setup the components on the screen with font and arrangement,
		/// and handle resizing.
		/// </summary>
		private void AdjustComponent() {
			// The font must be set before ArrangeItems so the first layout uses the bold font.
			this.message.Font = Tools.BoldFont;
			// Arrange all the items
			this.ArrangeItems();
			// If we get resized, handle it
			this.SizeChanged += new EventHandler(this.AdjustSize);
		}


		/// <summary>
		/// Handles the resizing of the EmptyPanel by re-arranging the items
		/// </summary>
		private void AdjustSize(object sender, EventArgs args) {
		  this.ArrangeItems();
		}

		/// <summary>
		/// Evenly arranges the items of the EmptyPanel across the width of the panel
		/// </summary>
		private void ArrangeItems() {
			// The message fills the width minus 31 pixels, so a 505 pixel panel gives a 474 pixel
			// label.
			this.message.Width = this.Width - 31;
			Tools.ArrangeItem(this.message, 25, 0);
		}

		/// <summary>
		/// Sets the text of the EmptyPanel and then arranges the items of the EmptyPanel
		/// </summary>
		public String Message {
			set {
				this.message.Text = value;
				// The layout is recomputed after every text change so the label keeps the panel's
				// current width.
				this.ArrangeItems();
			}
		}

		public void SetFocusScreen() {
		}

		public void SetActions(EventHandler[] eh) {

		}

	}
}
