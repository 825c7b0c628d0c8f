/*
 * Shows the account ID, user name and password filled from the saved AccountInfo values. OK parses
 * the ID as a GUID and writes all three back before closing with DialogResult.OK. Cancel closes
 * without saving. readOnly only locks the text boxes; OK still saves.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace AccountInfoLibrary
{
    public class AccountInfoForm : Form
    {
        private IContainer components;
        private Label labelAccountID;
        private Label labelUserName;
        private Label labelPassword;
        private TextBox textBoxAccountID;
        private TextBox textBoxUserName;
        private TextBox textBoxPassword;
        private Button buttonOK;
        private Button buttonCancel;

        public AccountInfoForm(bool readOnly)
        {
            InitializeComponent();
            textBoxAccountID.ReadOnly = readOnly;
            textBoxUserName.ReadOnly = readOnly;
            textBoxPassword.ReadOnly = readOnly;
            // Only a saved ID is shown, so an empty store leaves the box blank instead of showing
            // Guid.Empty.
            if (AccountInfo.HasAccountID)
                textBoxAccountID.Text = AccountInfo.AccountID.ToString();
            textBoxUserName.Text = AccountInfo.UserName;
            textBoxPassword.Text = AccountInfo.Password_RawText;
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            Guid accountID;
            // An empty or malformed ID warns, refocuses the ID box and leaves the dialog open with
            // nothing saved.
            if (!Guid.TryParse(textBoxAccountID.Text, out accountID))
            {
                MessageBox.Show("The account ID must be a GUID.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                textBoxAccountID.Focus();
                return;
            }
            AccountInfo.AccountID = accountID;
            AccountInfo.UserName = textBoxUserName.Text;
            AccountInfo.Password_RawText = textBoxPassword.Text;
            // Setting DialogResult before Close is what makes ShowDialog report OK to the caller.
            DialogResult = DialogResult.OK;
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                    components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
            labelAccountID = new Label();
            labelUserName = new Label();
            labelPassword = new Label();
            textBoxAccountID = new TextBox();
            textBoxUserName = new TextBox();
            textBoxPassword = new TextBox();
            buttonOK = new Button();
            buttonCancel = new Button();
            SuspendLayout();
            // 
            // labelAccountID
            // 
            labelAccountID.AutoSize = true;
            labelAccountID.Location = new Point(12, 15);
            labelAccountID.Name = "labelAccountID";
            labelAccountID.TabIndex = 0;
            labelAccountID.Text = "Account ID:";
            // 
            // textBoxAccountID
            // 
            textBoxAccountID.Location = new Point(100, 12);
            textBoxAccountID.Name = "textBoxAccountID";
            textBoxAccountID.Size = new Size(215, 20);
            textBoxAccountID.TabIndex = 1;
            // 
            // labelUserName
            // 
            labelUserName.AutoSize = true;
            labelUserName.Location = new Point(12, 45);
            labelUserName.Name = "labelUserName";
            labelUserName.TabIndex = 2;
            labelUserName.Text = "User name:";
            // 
            // textBoxUserName
            // 
            textBoxUserName.Location = new Point(100, 42);
            textBoxUserName.Name = "textBoxUserName";
            textBoxUserName.Size = new Size(215, 20);
            textBoxUserName.TabIndex = 3;
            // 
            // labelPassword
            // 
            labelPassword.AutoSize = true;
            labelPassword.Location = new Point(12, 75);
            labelPassword.Name = "labelPassword";
            labelPassword.TabIndex = 4;
            labelPassword.Text = "Password:";
            // 
            // textBoxPassword
            // 
            textBoxPassword.Location = new Point(100, 72);
            textBoxPassword.Name = "textBoxPassword";
            textBoxPassword.Size = new Size(215, 20);
            textBoxPassword.TabIndex = 5;
            textBoxPassword.UseSystemPasswordChar = true;
            // 
            // buttonOK
            // 
            buttonOK.Location = new Point(159, 110);
            buttonOK.Name = "buttonOK";
            buttonOK.Size = new Size(75, 23);
            buttonOK.TabIndex = 6;
            buttonOK.Text = "OK";
            buttonOK.UseVisualStyleBackColor = true;
            buttonOK.Click += buttonOK_Click;
            // 
            // buttonCancel
            // 
            buttonCancel.DialogResult = DialogResult.Cancel;
            buttonCancel.Location = new Point(240, 110);
            buttonCancel.Name = "buttonCancel";
            buttonCancel.Size = new Size(75, 23);
            buttonCancel.TabIndex = 7;
            buttonCancel.Text = "Cancel";
            buttonCancel.UseVisualStyleBackColor = true;
            // 
            // AccountInfoForm
            // 
            AcceptButton = buttonOK;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = buttonCancel;
            ClientSize = new Size(330, 145);
            Controls.Add(labelAccountID);
            Controls.Add(textBoxAccountID);
            Controls.Add(labelUserName);
            Controls.Add(textBoxUserName);
            Controls.Add(labelPassword);
            Controls.Add(textBoxPassword);
            Controls.Add(buttonOK);
            Controls.Add(buttonCancel);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "AccountInfoForm";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Account Info";
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
