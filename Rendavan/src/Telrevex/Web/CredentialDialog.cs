/*
 * Shows a fixed, centred dialog that asks for a user name and a masked password. Pressing OK or
 * Enter runs the OK handler: with a non-blank user name it copies both text box values into the
 * UserName and Password properties and sets DialogResult.OK. Cancel sets DialogResult.Cancel and
 * leaves the properties unchanged.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Rendavan.Util;
using Rendavan.Gui.Util;

namespace Telrevex.Web
{
	public class CredentialDialog : Form
	{
		#region windows generated code
		private Label lb_user;
		private Label lb_psw;
		private TextBox tb_user;
		private TextBox tb_psw;
		private Button bt_ok;
		private Button bt_cancel;
		private System.ComponentModel.Container components = null;
		public CredentialDialog()
		{
			InitializeComponent();
		}
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		private void InitializeComponent()
		{
			this.lb_user = new System.Windows.Forms.Label();
			this.lb_psw = new System.Windows.Forms.Label();
			this.tb_user = new System.Windows.Forms.TextBox();
			this.tb_psw = new System.Windows.Forms.TextBox();
			this.bt_ok = new System.Windows.Forms.Button();
			this.bt_cancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lb_user
			// 
			this.lb_user.Location = new System.Drawing.Point(40, 40);
			this.lb_user.Name = "lb_user";
			this.lb_user.TabIndex = 3;
			this.lb_user.Text = "User Name:";
			// 
			// lb_psw
			// 
			this.lb_psw.Location = new System.Drawing.Point(40, 88);
			this.lb_psw.Name = "lb_psw";
			this.lb_psw.Size = new System.Drawing.Size(88, 23);
			this.lb_psw.TabIndex = 4;
			this.lb_psw.Text = "Password:";
			// 
			// tb_user
			// 
			this.tb_user.Location = new System.Drawing.Point(160, 40);
			this.tb_user.Name = "tb_user";
			this.tb_user.Size = new System.Drawing.Size(152, 21);
			this.tb_user.TabIndex = 1;
			this.tb_user.Text = "";
			// 
			// tb_psw
			// 
			this.tb_psw.Location = new System.Drawing.Point(160, 88);
			this.tb_psw.Name = "tb_psw";
			this.tb_psw.PasswordChar = '*';
			this.tb_psw.Size = new System.Drawing.Size(152, 21);
			this.tb_psw.TabIndex = 2;
			this.tb_psw.Text = "";
			// 
			// bt_ok
			// 
			this.bt_ok.Location = new System.Drawing.Point(56, 160);
			this.bt_ok.Name = "bt_ok";
			this.bt_ok.TabIndex = 3;
			this.bt_ok.Text = "&OK";
			this.bt_ok.Click += new System.EventHandler(this.bt_ok_Click);
			// 
			// bt_cancel
			// 
			this.bt_cancel.Location = new System.Drawing.Point(240, 160);
			this.bt_cancel.Name = "bt_cancel";
			this.bt_cancel.TabIndex = 4;
			this.bt_cancel.Text = "&Cancel";
			this.bt_cancel.Click += new System.EventHandler(this.bt_cancel_Click);
			// 
			// CredentialDialog
			// 
			this.AcceptButton = this.bt_ok;
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
			this.BackColor = System.Drawing.SystemColors.Window;
			this.ClientSize = new System.Drawing.Size(400, 231);
			this.Controls.Add(this.bt_cancel);
			this.Controls.Add(this.bt_ok);
			this.Controls.Add(this.tb_user);
			this.Controls.Add(this.lb_user);
			this.Controls.Add(this.lb_psw);
			this.Controls.Add(this.tb_psw);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = Rendavan.Gui.Util.ResourceManager.Icon;
			this.MaximizeBox = false;
			this.Name = "CredentialDialog";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.ResumeLayout(false);

		}
		#endregion
		private string user;
		/// <summary>
		/// Null until OK succeeds; setting it does not fill the text box.
		/// </summary>
		public string UserName
		{
			get
			{
				return user;
			}
			set
			{
				user = value;
			}
		}
		/// <summary>
		/// Like UserName, stays null until OK succeeds, and setting it does not fill the password
		/// box.
		/// </summary>
		private string password;
		public string Password
		{
			get
			{
				return password;
			}
			set
			{
				password = value;
			}
		}
		private void bt_ok_Click(object sender, System.EventArgs e)
		{
			// Blank or whitespace-only user names keep the dialog open, since no DialogResult is
			// set; an empty password is accepted.
			if (tb_user.Text.Trim() == string.Empty)
			{
				MessageBox.Show("Please input username and password");
			}
			else
			{
				// Kept untrimmed, as typed.
				user = tb_user.Text;
				password = tb_psw.Text;
				// Setting DialogResult closes a dialog shown with ShowDialog.
				this.DialogResult = DialogResult.OK;
			}
		}
		private void bt_cancel_Click(object sender, System.EventArgs e)
		{
			// UserName and Password keep whatever values they held before.
			this.DialogResult = DialogResult.Cancel;
			this.Close();
		}
	}
}
