using System;
using System.Drawing;
using System.Windows.Forms;
using Rendavan.Gui.Util;

namespace Rendavan.Gui.CustomComponents {
	/// <summary>
	/// One step of a progress screen: a status image and the step's text.
	/// </summary>
	public class Step : Panel {

		public enum StepImage { PROCESSING, DONE, FAILED, CANCELING, CLOSING };

		private PictureBox picture;
		private SULabel steptext;

		public Step() : base() {
			this.picture = new PictureBox();
			this.steptext = new SULabel();
			this.SuspendLayout();
			//
			// picture: empty until the first Image is set
			//
			this.picture.Location = new Point(0, 0);
			this.picture.Name = "picture";
			this.picture.Size = new Size(20, 20);
			this.picture.SizeMode = PictureBoxSizeMode.CenterImage;
			//
			// steptext
			//
			this.steptext.Dock = DockStyle.Fill;
			this.steptext.Name = "steptext";
			this.steptext.TextAlign = ContentAlignment.TopLeft;
			//
			// Step: the text starts right of the image
			//
			this.BackColor = SystemColors.Window;
			this.Padding = new Padding(24, 2, 0, 2);
			this.MinimumSize = new Size(0, 20);
			this.Controls.Add(this.steptext);
			this.Controls.Add(this.picture);
			this.Name = "Step";
			this.ResumeLayout(false);
		}

		public override string Text {
			get { return steptext.Text; }
			set { steptext.Text = value; }
		}

		public override Font Font {
			get { return steptext.Font; }
			set { steptext.Font = value; }
		}

		public bool Bold {
			set { steptext.Font = value ? Tools.BoldFont : Tools.PlainFont; }
		}

		public StepImage Image {
			set {
				// Loaded and shown on the window's thread, like the texts of SULabel.
				if (InvokeRequired) {
					BeginInvoke(new MethodInvoker(delegate { Image = value; }));
					return;
				}
				switch (value) {
					case StepImage.PROCESSING:
						picture.Image = ResourceManager.ProcessingStatus;
						break;
					case StepImage.DONE:
						picture.Image = ResourceManager.DoneStatus;
						break;
					case StepImage.FAILED:
						picture.Image = ResourceManager.FailedStatus;
						break;
					case StepImage.CANCELING:
						picture.Image = ResourceManager.CancelingStatus;
						break;
					case StepImage.CLOSING:
						picture.Image = ResourceManager.ClosingStatus;
						break;
				}
			}
		}
	}
}
