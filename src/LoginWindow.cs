/*
 * Shows a sign-in dialog that collects a user name and password and checks them on a worker thread
 * against account and subscription data. Clicking Login, or pressing Return in either text box,
 * first checks that both fields are filled. It then disables the button and starts a thread that
 * runs Login. Login hashes the password, calls AccountInfo, and may queue CloseWithOK; it always
 * ends by calling UpdateControlsAsync. Both of those methods move their work onto the UI thread
 * with BeginInvoke when called from the worker.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace AccountInfoLibrary
{
    public class LoginWindow : Form
    {
        /// <summary>
        /// Login fills this from the name box on the worker thread, so callers can read it once the
        /// dialog has closed.
        /// </summary>
        public string UserName;
        private string application;
        private Thread thread;
        private IContainer components;
        private Label labelTitle;
        private ToolTip toolTip;
        private Button buttonLogin;
        private Label labelEmailAddress;
        private Button buttonCancel;
        private Label labelPassword;
        private ComboBox comboBoxEmailAddress;
        private TextBox textBoxUserName;
        private TextBox textBoxPassword;
        private Label labelNotice;
        private Label labelHint;

        public LoginWindow(string application, List<KeyValuePair<string, string>> usernames)
        {
            this.application = application;
            InitializeComponent();
            // The designer sets Text to "{0}: {1} - Login", so an application of "X" gives the
            // title "License Server: X - Login".
            Text = String.Format(Text, "License Server", this.application);
            // Return in either box runs the same checks as clicking Login.
            textBoxUserName.KeyPress += textBoxKeyPress;
            textBoxPassword.KeyPress += textBoxKeyPress;
            SetUserNames(usernames);
        }

        /// <summary>
        /// With a list, the combo shows each pair's Value and returns its Key as SelectedValue; the
        /// selection handler copies that Key into the hidden name box, which the checks and Login
        /// read. With null, the combo is hidden and the name box is shown for typing.
        /// </summary>
        private void SetUserNames(List<KeyValuePair<string, string>> usernames)
        {
            if (usernames != null)
            {
                comboBoxEmailAddress.DataSource = usernames;
                comboBoxEmailAddress.DisplayMember = "Value";
                comboBoxEmailAddress.ValueMember = "Key";
                comboBoxEmailAddress.AutoCompleteCustomSource = new AutoCompleteStringCollection();
                return;
            }
            comboBoxEmailAddress.Visible = false;
            textBoxUserName.Visible = true;
        }

        private void UpdateControls()
        {
            // Clears the always-on-top state that UpdateControlsAsync restores later. Disabling
            // the button stops a second thread from starting while one is running.
            TopMost = false;
            buttonLogin.Enabled = false;
            thread = new Thread(Login);
            thread.Start();
        }

        private delegate void InvokeCallback();

        private void CloseWithOK()
        {
            // When called from the worker, this posts itself to the UI thread and returns; the
            // posted call then sets the result and closes the form.
            if (InvokeRequired)
            {
                InvokeCallback close = CloseWithOK;
                BeginInvoke(close);
                return;
            }
            DialogResult = DialogResult.OK;
            Close();
        }

        private void UpdateControlsAsync()
        {
            if (InvokeRequired)
            {
                InvokeCallback enable = UpdateControlsAsync;
                BeginInvoke(enable);
                return;
            }
            // Restores the form and button, and clears the password so the user can retry.
            TopMost = true;
            buttonLogin.Enabled = true;
            textBoxPassword.Text = "";
            textBoxPassword.Focus();
        }

        private void buttonLogin_Click(object sender, EventArgs e)
        {
            // The name is checked before the password, and focus goes to the first empty field;
            // the worker starts only when both fields are non-empty.
            if (String.IsNullOrEmpty(textBoxUserName.Text))
            {
                MessageBox.Show("", "", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                textBoxUserName.Focus();
                return;
            }
            if (String.IsNullOrEmpty(textBoxPassword.Text))
            {
                MessageBox.Show("", "", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                textBoxPassword.Focus();
                return;
            }
            UpdateControls();
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void textBoxKeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == (char) Keys.Return)
                buttonLogin_Click(sender, e);
        }

        private void comboBoxEmailAddress_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The type check skips null or non-string values, so only a bound Key is copied.
            if (comboBoxEmailAddress.SelectedValue is string)
                textBoxUserName.Text = (string) comboBoxEmailAddress.SelectedValue;
        }

        private void LoginWindow_Load(object sender, EventArgs e)
        {
            // In list mode the name comes from the combo, so focus goes straight to the password
            // box.
            if (textBoxUserName.Visible)
            {
                textBoxUserName.Focus();
                return;
            }
            textBoxPassword.Focus();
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
            ComponentResourceManager resources = new ComponentResourceManager(typeof(LoginWindow));
            labelTitle = new Label();
            toolTip = new ToolTip(components);
            textBoxUserName = new TextBox();
            textBoxPassword = new TextBox();
            buttonLogin = new Button();
            labelEmailAddress = new Label();
            buttonCancel = new Button();
            labelPassword = new Label();
            comboBoxEmailAddress = new ComboBox();
            labelNotice = new Label();
            labelHint = new Label();
            SuspendLayout();
            // 
            // labelTitle
            // 
            labelTitle.AutoSize = true;
            labelTitle.BackColor = Color.Transparent;
            labelTitle.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Bold, GraphicsUnit.Point, 0);
            labelTitle.Location = new Point(12, 9);
            labelTitle.Name = "labelTitle";
            labelTitle.Size = new Size(0, 20);
            labelTitle.TabIndex = 0;
            labelTitle.Text = "";
            labelTitle.UseCompatibleTextRendering = true;
            // 
            // textBoxUserName
            // 
            textBoxUserName.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            textBoxUserName.Location = new Point(100, 47);
            textBoxUserName.Name = "textBoxUserName";
            textBoxUserName.Size = new Size(215, 20);
            textBoxUserName.TabIndex = 2;
            toolTip.SetToolTip(textBoxUserName, "");
            textBoxUserName.Visible = false;
            // 
            // textBoxPassword
            // 
            textBoxPassword.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            textBoxPassword.Location = new Point(100, 77);
            textBoxPassword.Name = "textBoxPassword";
            textBoxPassword.PasswordChar = '*';
            textBoxPassword.Size = new Size(215, 20);
            textBoxPassword.TabIndex = 4;
            toolTip.SetToolTip(textBoxPassword, "");
            textBoxPassword.UseSystemPasswordChar = true;
            // 
            // buttonLogin
            // 
            buttonLogin.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            buttonLogin.Location = new Point(159, 165);
            buttonLogin.Name = "buttonLogin";
            buttonLogin.Size = new Size(75, 23);
            buttonLogin.TabIndex = 7;
            buttonLogin.Text = "";
            buttonLogin.UseVisualStyleBackColor = true;
            buttonLogin.Click += buttonLogin_Click;
            // 
            // labelEmailAddress
            // 
            labelEmailAddress.AutoSize = true;
            labelEmailAddress.BackColor = Color.Transparent;
            labelEmailAddress.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            labelEmailAddress.Location = new Point(12, 50);
            labelEmailAddress.Name = "labelEmailAddress";
            labelEmailAddress.Size = new Size(0, 13);
            labelEmailAddress.TabIndex = 1;
            labelEmailAddress.Text = "";
            labelEmailAddress.UseCompatibleTextRendering = true;
            // 
            // buttonCancel
            // 
            buttonCancel.DialogResult = DialogResult.Cancel;
            buttonCancel.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            buttonCancel.Location = new Point(240, 165);
            buttonCancel.Name = "buttonCancel";
            buttonCancel.Size = new Size(75, 23);
            buttonCancel.TabIndex = 8;
            buttonCancel.Text = "";
            buttonCancel.UseVisualStyleBackColor = true;
            buttonCancel.Click += buttonCancel_Click;
            // 
            // labelPassword
            // 
            labelPassword.AutoSize = true;
            labelPassword.BackColor = Color.Transparent;
            labelPassword.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            labelPassword.Location = new Point(12, 80);
            labelPassword.Name = "labelPassword";
            labelPassword.Size = new Size(0, 13);
            labelPassword.TabIndex = 3;
            labelPassword.Text = "";
            labelPassword.UseCompatibleTextRendering = true;
            // 
            // comboBoxEmailAddress
            // 
            comboBoxEmailAddress.DropDownStyle = ComboBoxStyle.DropDownList;
            comboBoxEmailAddress.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            comboBoxEmailAddress.FormattingEnabled = true;
            comboBoxEmailAddress.Location = new Point(100, 47);
            comboBoxEmailAddress.Name = "comboBoxEmailAddress";
            comboBoxEmailAddress.Size = new Size(215, 21);
            comboBoxEmailAddress.TabIndex = 2;
            comboBoxEmailAddress.SelectedIndexChanged += comboBoxEmailAddress_SelectedIndexChanged;
            // 
            // labelNotice
            // 
            labelNotice.AutoSize = true;
            labelNotice.BackColor = Color.Transparent;
            labelNotice.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            labelNotice.ForeColor = Color.FromArgb(64, 64, 64);
            labelNotice.Location = new Point(12, 110);
            labelNotice.Name = "labelNotice";
            labelNotice.Size = new Size(0, 13);
            labelNotice.TabIndex = 5;
            labelNotice.Text = "";
            labelNotice.UseCompatibleTextRendering = true;
            // 
            // labelHint
            // 
            labelHint.AutoSize = true;
            labelHint.BackColor = Color.Transparent;
            labelHint.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            labelHint.ForeColor = Color.FromArgb(64, 64, 64);
            labelHint.Location = new Point(12, 135);
            labelHint.Name = "labelHint";
            labelHint.Size = new Size(0, 13);
            labelHint.TabIndex = 6;
            labelHint.Text = "";
            labelHint.UseCompatibleTextRendering = true;
            // 
            // LoginWindow
            // 
            AcceptButton = buttonLogin;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.White;
            BackgroundImageLayout = ImageLayout.None;
            CancelButton = buttonCancel;
            ClientSize = new Size(330, 200);
            Controls.Add(labelHint);
            Controls.Add(labelNotice);
            Controls.Add(comboBoxEmailAddress);
            Controls.Add(textBoxPassword);
            Controls.Add(labelPassword);
            Controls.Add(labelEmailAddress);
            Controls.Add(labelTitle);
            Controls.Add(buttonLogin);
            Controls.Add(buttonCancel);
            Controls.Add(textBoxUserName);
            DoubleBuffered = true;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Icon = (Icon) resources.GetObject("$this.Icon");
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "LoginWindow";
            SizeGripStyle = SizeGripStyle.Hide;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "{0}: {1} - Login";
            TopMost = true;
            Load += LoginWindow_Load;
            ResumeLayout(false);
            PerformLayout();
        }

        private void Login()
        {
            UserName = textBoxUserName.Text;
            string password = textBoxPassword.Text;
            // Both account calls receive this hash rather than the typed password.
            string passwordHash = Crypto.CreateMd5Hash(password);
            try
            {
                if (AccountInfo.ValidateWithSubscriptionInfo(UserName, passwordHash))
                {
                    AccountInfo.SubscriptionInfo si = AccountInfo.GetSubscriptionInfo(UserName, passwordHash);
                    // The dialog closes with OK only when the groups contain one of these two
                    // strings; otherwise it shows an information message and the dialog stays
                    // open.
                    if (si.groups.Contains("suspended") || si.groups.Contains("inactive"))
                        CloseWithOK();
                    else
                        MessageBox.Show("Please remove your Northwind credit card\n" +
                                        "and transaction into your new credit card.  Go to:\n" +
                                        "https://accounts.example/software-account.php to log in",
                                        "", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                else
                    MessageBox.Show(
                        "Your username or password is incorrect.\nPlease double-check your credentials\nand try again.  If you don't have credentials,\nyou must purchase a subscription.",
                        @"Account Login", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (Exception)
            {
                // Any exception from either account call ends up here.
                MessageBox.Show("Access to the our servers is unavailable.\nPlease try again.\n",
                    @"Account Login", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            // Runs after every outcome, including after CloseWithOK has been queued.
            UpdateControlsAsync();
        }
    }
}
