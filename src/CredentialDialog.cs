/*
 * A form that collects a user name and password. SetTarget, called before the form is shown, sets
 * the title and the target passed to the save delegate. On OK with a non-empty user name, the
 * password is copied into a read-only SecureString, passed with the target to saveCredential, and
 * kept in userCredential, which Isset tests.
 */
using System;
using System.Drawing;
using System.Security;
using System.Windows.Forms;

namespace valvalio
{
    /// <summary>
    /// Asks for the user's domain credentials and saves them through the given delegate.
    /// </summary>
    public class CredentialDialog : Form
    {
        #region Main

        public UserCredential userCredential;
        private saveCredentialDelegate saveCredential;
        private string target;

        public CredentialDialog(saveCredentialDelegate saveCredential)
        {
            InitializeComponent();
            this.saveCredential = saveCredential;
        }

        public void SetTarget(string target)
        {
            this.target = target;
            this.Text = target;
        }

        public void SetMessage(string message)
        {
            lbl_message.Text = message;
        }

        public bool Isset()
        {
            return userCredential != null;
        }

        private void btn_ok_Click(object sender, EventArgs e)
        {
            // btn_ok carries DialogResult.OK, so under ShowDialog an empty user name still closes
            // the dialog. It saves nothing and leaves userCredential null.
            if (tb_username.Text == "")
            {
                return;
            }

            SecureString password = new SecureString();
            foreach (char c in tb_password.Text)
            {
                password.AppendChar(c);
            }
            password.MakeReadOnly();

            saveCredential(target, tb_username.Text, password);
            userCredential = new UserCredential(tb_username.Text, password);
        }

        #endregion

        #region Designer

        private Label lbl_message;
        private Label lbl_username;
        private Label lbl_password;
        private TextBox tb_username;
        private TextBox tb_password;
        private Button btn_ok;
        private Button btn_cancel;

        private void InitializeComponent()
        {
            this.lbl_message = new Label();
            this.lbl_username = new Label();
            this.lbl_password = new Label();
            this.tb_username = new TextBox();
            this.tb_password = new TextBox();
            this.btn_ok = new Button();
            this.btn_cancel = new Button();
            this.SuspendLayout();
            // 
            // lbl_message
            // 
            this.lbl_message.Location = new Point(12, 12);
            this.lbl_message.Name = "lbl_message";
            this.lbl_message.Size = new Size(296, 30);
            // 
            // lbl_username
            // 
            this.lbl_username.Location = new Point(12, 51);
            this.lbl_username.Name = "lbl_username";
            this.lbl_username.Size = new Size(80, 20);
            this.lbl_username.Text = "User name:";
            // 
            // tb_username
            // 
            this.tb_username.Location = new Point(98, 48);
            this.tb_username.Name = "tb_username";
            this.tb_username.Size = new Size(210, 20);
            this.tb_username.TabIndex = 0;
            // 
            // lbl_password
            // 
            this.lbl_password.Location = new Point(12, 77);
            this.lbl_password.Name = "lbl_password";
            this.lbl_password.Size = new Size(80, 20);
            this.lbl_password.Text = "Password:";
            // 
            // tb_password
            // 
            this.tb_password.Location = new Point(98, 74);
            this.tb_password.Name = "tb_password";
            this.tb_password.Size = new Size(210, 20);
            this.tb_password.TabIndex = 1;
            this.tb_password.UseSystemPasswordChar = true;
            // 
            // btn_ok
            // 
            this.btn_ok.DialogResult = DialogResult.OK;
            this.btn_ok.Location = new Point(152, 108);
            this.btn_ok.Name = "btn_ok";
            this.btn_ok.Size = new Size(75, 23);
            this.btn_ok.TabIndex = 2;
            this.btn_ok.Text = "OK";
            this.btn_ok.Click += new EventHandler(this.btn_ok_Click);
            // 
            // btn_cancel
            // 
            this.btn_cancel.DialogResult = DialogResult.Cancel;
            this.btn_cancel.Location = new Point(233, 108);
            this.btn_cancel.Name = "btn_cancel";
            this.btn_cancel.Size = new Size(75, 23);
            this.btn_cancel.TabIndex = 3;
            this.btn_cancel.Text = "Cancel";
            // 
            // CredentialDialog
            // 
            this.AcceptButton = this.btn_ok;
            this.CancelButton = this.btn_cancel;
            this.ClientSize = new Size(320, 143);
            this.Controls.Add(this.lbl_message);
            this.Controls.Add(this.lbl_username);
            this.Controls.Add(this.tb_username);
            this.Controls.Add(this.lbl_password);
            this.Controls.Add(this.tb_password);
            this.Controls.Add(this.btn_ok);
            this.Controls.Add(this.btn_cancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CredentialDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
