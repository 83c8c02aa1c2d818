using System;
using System.Drawing;
using System.Windows.Forms;

namespace SolmeRex.Forms
{
    /// <summary>
    /// The main window: the account's packages, each by its name and protocol.
    /// </summary>
    public class MainForm : Form
    {
        private ListBox AccountListBox;

        public MainForm(bool silentStart)
        {
            InitializeComponent();

            if (silentStart)
            {
                WindowState = FormWindowState.Minimized;
            }

            FormClosed += delegate { Application.Exit(); };

            RefreshAccountList();
        }

        private void RefreshAccountList()
        {
            AccountListBox.Items.Clear();

            foreach (var account in Account.Instance.AccountList)
            {
                AccountListBox.Items.Add($"{account.Name} ({EnumHelpers.GetEnumDescription(account.PreferredProtocol)})");
            }
        }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == Win32API.WM_SHOWME)
            {
                if (WindowState == FormWindowState.Minimized)
                    WindowState = FormWindowState.Normal;

                TopMost = true;
                TopMost = false;
            }
            base.WndProc(ref m);
        }

        private void InitializeComponent()
        {
            AccountListBox = new ListBox();
            SuspendLayout();
            // 
            // AccountListBox
            // 
            AccountListBox.Location = new Point(12, 12);
            AccountListBox.Name = "AccountListBox";
            AccountListBox.Size = new Size(560, 160);
            AccountListBox.TabIndex = 0;
            // 
            // MainForm
            // 
            ClientSize = new Size(584, 184);
            Controls.Add(AccountListBox);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            Name = "MainForm";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "PelreRex Client";
            ResumeLayout(false);
        }
    }
}
