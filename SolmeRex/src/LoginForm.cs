/*
 * Collects an e-mail and password, or a stored key, and runs authentication on a BackgroundWorker.
 * It then reports an error, offers an update, or hides itself behind the main window.
 * LoginButtonClick locks the inputs and starts the worker. AttemptLogin_DoWork builds the Login
 * object off the UI thread. AttemptLogin_RunWorkerCompleted unlocks the inputs and passes the
 * result to ProcessLogin, which the constructor also calls directly when it is given a Login
 * object.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using Logger;
using SolmeRex.AccountInterfaces;
using SolmeRex.Forms;

namespace SolmeRex
{
    public class LoginForm : Form
    {
        /// <summary>
        /// Main window that ProcessLogin opens modally after a successful login; the login form is
        /// hidden while it is open.
        /// </summary>
        MainForm _dialform;

        private TextBox BillingEmailInput;
        private Label label1;
        private TextBox BillingPasswordInput;
        private Button LoginButton;
        /// <summary>
        /// Runs the Login construction off the UI thread; its progress and completion events come
        /// back on the UI thread, so those handlers update controls directly.
        /// </summary>
        private BackgroundWorker AttemptLogin;
        private Label LoginStatusText;
        private CheckBox SaveDetailsCheck;
        private PictureBox loadingGif;
        private Label label2;
        private LabelButton purchaseButton;
        private LabelButton forgotPW;

        private readonly Log _writer = Log.Instance;
        private readonly Settings _settings = Settings.Instance;

        private IContainer components = null;

        public LoginForm(Login login = null)
        {
            InitializeComponent();

            Load += delegate { Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath); };

            StartPosition = FormStartPosition.CenterScreen;

            Text = string.Format("{0} ({1})", Text, Application.ProductVersion);

            // Attempt to automatically login with the key if the user info is found
            if (_settings.Email != null)
            {
                // Nothing here fills the email box, so it stays empty and AttemptLogin_DoWork
                // takes the key-only branch, using the stored key as the secret.
                BillingPasswordInput.Text = _settings.Key;
                LoginButtonClick(null, null);
            }

            // Will only pass a login object in if the login app is restarting multibox
            if (login != null)
            {
                ProcessLogin(login);
            }
        }

        private void ProcessLogin(Login login)
        {
            // The update prompt comes before the error and success checks. Choosing Yes launches
            // the updater elevated without waiting and exits, so the login result is never used.
            // Choosing No falls through to normal handling.
            if (login.UpdateAvailable)
            {
                if (MessageBox.Show(@"An update is available, would you like to install it?", @"PelreRex",
                    MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    // The beta flag appends --beta to the updater arguments; RunElevated splits
                    // this command at its first space.
                    RunElevated("JalmeTec.exe --update " + (_settings.Beta ? "--beta" : ""), false);
                    AttemptLogin.CancelAsync();
                    Application.Exit();
                    return;
                }
            }

            if (login.Error != null)
            {
                // Give the user a (hopefully) more helpful msg.
                if (login.Error.Contains("Invalid") || login.Error.Contains("Credentials rejected"))
                {
                    // Messages containing "Invalid" or "Credentials rejected" are replaced by a
                    // fixed credentials message; all other errors are shown as received.
                    login.Error = "The e-mail address or password specified was incorrect.\nPlease verify your log in credentials and try again.";
                }

                MessageBox.Show(login.Error, @"PelreRex Error", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
            }
            else if (login.Success)
            {
                // The login form is hidden before ShowDialog, which blocks until the main window
                // closes.
                _dialform = new MainForm(false);
                Visible = false;
                _dialform.ShowDialog();
                _dialform.Activate();
            }
        }

        private void LoginButtonClick(object sender, EventArgs e)
        {
            // Only the password is required; when the email is empty, AttemptLogin_DoWork treats
            // the password text as a key.
            if (String.IsNullOrEmpty(BillingPasswordInput.Text)) // Allow null email for key login
            {
                MessageBox.Show("You must provide an e-mail address and password before attempting to log in.", "PelreRex Error", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
            }
            else
            {
                // The inputs stay disabled until AttemptLogin_RunWorkerCompleted re-enables them,
                // so the worker cannot be started a second time while it is busy.
                LoginButton.Enabled = false;
                BillingEmailInput.Enabled = false;
                BillingPasswordInput.Enabled = false;

                // Remove whitespace from password fields as copy-paste errors often occur
                BillingPasswordInput.Text = BillingPasswordInput.Text.Trim();
                LoginStatusText.Text = @"Logging in...";
                loadingGif.Visible = true;
                // The worker receives a two-element array: index 0 holds the email, index 1 the
                // trimmed password or key.
                AttemptLogin.RunWorkerAsync(new [] { this.BillingEmailInput.Text, this.BillingPasswordInput.Text });
            }
        }

        private void AttemptLogin_DoWork(object sender, DoWorkEventArgs e)
        {
            _settings.Save = SaveDetailsCheck.Checked;
            var creds = e.Argument as string[];
            // AttemptLogin_ProgressChanged appends "...", so "Authenticating" is shown as
            // "Authenticating...".
            AttemptLogin.ReportProgress(0, @"Authenticating");

            Login login;
            // An empty email selects the single-argument Login constructor, which sends the
            // password field as a key.
            if (creds[0] == "")
            {
                login = new Login(creds[1]); // Login with key
            }
            else
            {
                login = new Login(creds[0], creds[1]);
            }
            AttemptLogin.ReportProgress(0, @"Login successful");

            e.Result = login;
        }

        private void AttemptLogin_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            LoginButton.Enabled = true;
            LoginStatusText.Text = @"";
            BillingEmailInput.Enabled = true;
            BillingPasswordInput.Enabled = true;
            // The form is made visible before ProcessLogin runs; ProcessLogin hides it again only
            // on success.
            Visible = true;
            loadingGif.Visible = false;

            ProcessLogin((Login) e.Result);
        }
        /// <summary>
        /// Starts a program with the runas verb, which asks Windows for elevation. The command is
        /// split at its first space: "a.exe --update --beta" gives FileName "a.exe" and Arguments "
        /// --update --beta". If starting throws Win32Exception, for example when the elevation
        /// prompt is declined, it logs the exception and returns false. With wait set to true it
        /// blocks until the process exits.
        /// </summary>
        private bool RunElevated(string fileName, bool wait = true)
        {

            _writer.WriteToLog(fileName + " has been requested to run and " + (wait ? "will" : "won't") + " wait.");
            var startInfo = new ProcessStartInfo();
            if (fileName.Split(' ').Length > 1)
            {
                startInfo.FileName = fileName.Split(' ')[0];
                startInfo.Arguments = fileName.Substring(fileName.IndexOf(' '));
            }
            else
            {
                startInfo.FileName = fileName;
            }
            // The child process starts in this process's current working directory.
            startInfo.WorkingDirectory = Directory.GetCurrentDirectory();
            startInfo.Verb = "runas";
            try
            {
                var p = Process.Start(startInfo);
                if (wait) p.WaitForExit();
                return true;
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                _writer.WriteToLog(ex.ToString());
                return false;
            }
        }

        private void AttemptLogin_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            var text = e.UserState as string;
            LoginStatusText.Text = text + "...";
        }

        private void purchaseButton_Click(object sender, EventArgs e)
        {
            OpenPage("https://portal.example/order/");
        }

        private void forgotPW_Click(object sender, EventArgs e)
        {
            OpenPage("https://portal.example/reset_password/");
        }

        // Mono's Process.Start hands no URL to the desktop's handler, which is xdg-open there.
        private static void OpenPage(string url)
        {
            if (Type.GetType("Mono.Runtime") != null)
                Process.Start("xdg-open", url);
            else
                Process.Start(url);
        }

        private void BillingEmailInput_TextChanged(object sender, EventArgs e)
        {

        }

        private void BillingPasswordInput_TextChanged(object sender, EventArgs e)
        {

        }

        protected override void WndProc(ref Message m)
        {
            // On WM_SHOWME a minimized window is restored, and switching TopMost on and then off
            // raises the window above the others without leaving it pinned on top.
            if (m.Msg == Win32API.WM_SHOWME)
            {
                if (WindowState == FormWindowState.Minimized)
                    WindowState = FormWindowState.Normal;
                // make our form jump to the top of everything
                    
                TopMost = true;
                TopMost = false;
            }
            // Every message, WM_SHOWME included, still reaches the base handler.
            base.WndProc(ref m);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. It wires the worker's three handlers, sets AcceptButton so that Enter
        /// triggers LoginButtonClick, and starts with Save Login checked and the loading image
        /// hidden.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new ComponentResourceManager(typeof(LoginForm));
            BillingEmailInput = new TextBox();
            label1 = new Label();
            BillingPasswordInput = new TextBox();
            LoginButton = new Button();
            AttemptLogin = new BackgroundWorker();
            LoginStatusText = new Label();
            SaveDetailsCheck = new CheckBox();
            loadingGif = new PictureBox();
            label2 = new Label();
            forgotPW = new LabelButton();
            purchaseButton = new LabelButton();
            ((ISupportInitialize)loadingGif).BeginInit();
            SuspendLayout();
            // 
            // BillingEmailInput
            // 
            BillingEmailInput.Location = new Point(12, 161);
            BillingEmailInput.Margin = new Padding(4);
            BillingEmailInput.Name = "BillingEmailInput";
            BillingEmailInput.Size = new Size(329, 21);
            BillingEmailInput.TabIndex = 1;
            BillingEmailInput.TextChanged += BillingEmailInput_TextChanged;
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.BackColor = Color.Transparent;
            label1.Font = new Font("Arial", 14F, FontStyle.Bold, GraphicsUnit.Pixel);
            label1.Location = new Point(11, 141);
            label1.Margin = new Padding(4, 0, 4, 0);
            label1.Name = "label1";
            label1.Size = new Size(51, 16);
            label1.TabIndex = 3;
            label1.Text = "EMAIL";
            // 
            // BillingPasswordInput
            // 
            BillingPasswordInput.Location = new Point(12, 216);
            BillingPasswordInput.Margin = new Padding(4);
            BillingPasswordInput.Name = "BillingPasswordInput";
            BillingPasswordInput.Size = new Size(329, 21);
            BillingPasswordInput.TabIndex = 2;
            BillingPasswordInput.UseSystemPasswordChar = true;
            BillingPasswordInput.TextChanged += BillingPasswordInput_TextChanged;
            // 
            // LoginButton
            // 
            LoginButton.Font = new Font("Microsoft Sans Serif", 11F, FontStyle.Regular, GraphicsUnit.Pixel);
            LoginButton.Location = new Point(269, 258);
            LoginButton.Margin = new Padding(4);
            LoginButton.Name = "LoginButton";
            LoginButton.Size = new Size(72, 22);
            LoginButton.TabIndex = 4;
            LoginButton.Text = "Log In";
            LoginButton.UseVisualStyleBackColor = true;
            LoginButton.Click += LoginButtonClick;
            // 
            // AttemptLogin
            // 
            AttemptLogin.WorkerReportsProgress = true;
            AttemptLogin.WorkerSupportsCancellation = true;
            AttemptLogin.DoWork += AttemptLogin_DoWork;
            AttemptLogin.ProgressChanged += AttemptLogin_ProgressChanged;
            AttemptLogin.RunWorkerCompleted += AttemptLogin_RunWorkerCompleted;
            // 
            // LoginStatusText
            // 
            LoginStatusText.AutoSize = true;
            LoginStatusText.BackColor = Color.Transparent;
            LoginStatusText.Location = new Point(37, 263);
            LoginStatusText.Margin = new Padding(4, 0, 4, 0);
            LoginStatusText.Name = "LoginStatusText";
            LoginStatusText.Size = new Size(0, 13);
            LoginStatusText.TabIndex = 7;
            // 
            // SaveDetailsCheck
            // 
            SaveDetailsCheck.AutoSize = true;
            SaveDetailsCheck.BackColor = Color.Transparent;
            SaveDetailsCheck.Checked = true;
            SaveDetailsCheck.CheckState = CheckState.Checked;
            SaveDetailsCheck.Font = new Font("Microsoft Sans Serif", 11F, FontStyle.Regular, GraphicsUnit.Pixel);
            SaveDetailsCheck.Location = new Point(181, 262);
            SaveDetailsCheck.Margin = new Padding(4);
            SaveDetailsCheck.Name = "SaveDetailsCheck";
            SaveDetailsCheck.Size = new Size(80, 17);
            SaveDetailsCheck.TabIndex = 3;
            SaveDetailsCheck.Text = "Save Login";
            SaveDetailsCheck.UseVisualStyleBackColor = false;
            // 
            // loadingGif
            // 
            loadingGif.BackColor = Color.Transparent;
            loadingGif.Image = (Image)resources.GetObject("loadingGif.Image");
            loadingGif.Location = new Point(14, 260);
            loadingGif.Margin = new Padding(4);
            loadingGif.Name = "loadingGif";
            loadingGif.Size = new Size(21, 21);
            loadingGif.TabIndex = 9;
            loadingGif.TabStop = false;
            loadingGif.Visible = false;
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.BackColor = Color.Transparent;
            label2.Font = new Font("Arial", 14F, FontStyle.Bold, GraphicsUnit.Pixel);
            label2.Location = new Point(9, 196);
            label2.Margin = new Padding(4, 0, 4, 0);
            label2.Name = "label2";
            label2.Size = new Size(87, 16);
            label2.TabIndex = 4;
            label2.Text = "PASSWORD";
            // 
            // forgotPW
            // 
            forgotPW.Anchor = AnchorStyles.Right;
            forgotPW.AutoSize = true;
            forgotPW.BackColor = Color.Transparent;
            forgotPW.Cursor = Cursors.Default;
            forgotPW.Font = new Font("Arial", 14F, FontStyle.Bold, GraphicsUnit.Pixel);
            forgotPW.ForeColor = Color.FromArgb(187, 210, 235);
            forgotPW.Location = new Point(209, 104);
            forgotPW.Margin = new Padding(0);
            forgotPW.Name = "forgotPW";
            forgotPW.Size = new Size(136, 16);
            forgotPW.TabIndex = 11;
            forgotPW.Text = "RESET PASSWORD";
            forgotPW.Click += forgotPW_Click;
            // 
            // purchaseButton
            // 
            purchaseButton.AutoSize = true;
            purchaseButton.BackColor = Color.Transparent;
            purchaseButton.Cursor = Cursors.Default;
            purchaseButton.Font = new Font("Arial", 14F, FontStyle.Bold, GraphicsUnit.Pixel);
            purchaseButton.ForeColor = Color.FromArgb(187, 210, 235);
            purchaseButton.Location = new Point(9, 104);
            purchaseButton.Margin = new Padding(0);
            purchaseButton.Name = "purchaseButton";
            purchaseButton.Size = new Size(129, 16);
            purchaseButton.TabIndex = 10;
            purchaseButton.Text = "ORDER ACCOUNT";
            purchaseButton.Click += purchaseButton_Click;
            // 
            // LoginForm
            // 
            AcceptButton = LoginButton;
            AutoScaleMode = AutoScaleMode.None;
            BackgroundImage = (Image)resources.GetObject("$this.BackgroundImage");
            BackgroundImageLayout = ImageLayout.None;
            ClientSize = new Size(354, 291);
            Controls.Add(forgotPW);
            Controls.Add(purchaseButton);
            Controls.Add(loadingGif);
            Controls.Add(SaveDetailsCheck);
            Controls.Add(LoginStatusText);
            Controls.Add(LoginButton);
            Controls.Add(BillingPasswordInput);
            Controls.Add(label2);
            Controls.Add(label1);
            Controls.Add(BillingEmailInput);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            Margin = new Padding(4);
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "LoginForm";
            Text = "PelreRex Client";
            ((ISupportInitialize)loadingGif).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
