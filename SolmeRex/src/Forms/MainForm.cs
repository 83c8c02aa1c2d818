/*
 * The main window builds its controls in code and shows the account's packages as a list. Picking
 * a package fills a country, city and network cascade from that package's cities and, for Open
 * packages, an editable copy of the package's settings. Switch, protocol and apply actions run on
 * background threads; their results arrive as notifications named in Results, which update the
 * status line and reload the list. A timer starts a poll each minute, whose result updates the
 * bottom line and can log the user out.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using SolmeRex.Actions;

namespace SolmeRex.Forms
{
    /// <summary>
    /// The main window: the account's packages, each by its name and protocol; switching a
    /// package's server, its OpenVPN protocol and settings; the poll; starting at login.
    /// </summary>
    public class MainForm : Form
    {
        private ListBox AccountListBox;
        private ComboBox CountryBox;
        private ComboBox CityBox;
        private ComboBox NetworkBox;
        private Button SwitchButton;
        private Button SwitchProtocolButton;
        private CheckBox StartupCheck;
        private GroupBox OpenSettingsGroup;
        private CheckBox UdpCheck;
        private NumericUpDown MtuInput;
        private NumericUpDown MssInput;
        private NumericUpDown FragmentInput;
        private TextBox CipherInput;
        private CheckBox TlsCheck;
        private TextBox ScrambleInput;
        private TextBox ScrambleWordInput;
        private Button ApplyButton;
        private Label StatusText;
        private Label PollText;
        private System.Windows.Forms.Timer PollTimer;

        private readonly RegistryStartupHelper _startupHelper = new RegistryStartupHelper();
        /// <summary>
        /// A copy of AccountList taken together with the list box rows, so row i is
        /// _shownAccounts[i] even if Generate refills the shared list.
        /// </summary>
        private List<IAccount> _shownAccounts = new List<IAccount>();
        private ServerSwitchInfo _serverSwitchInfo;
        /// <summary>
        /// A clone of the selected Open package, edited through the inputs and sent on Apply; it is
        /// null for any other package.
        /// </summary>
        private Open _openSettings;
        /// <summary>
        /// Set once a poll reports a logout; after that, closing this form does not exit the
        /// application and later polls are ignored.
        /// </summary>
        private bool _loggedOut;

        private static readonly Dictionary<string, string> Results = new Dictionary<string, string>
        {
            { "pelrerex.switch.success", "Server switched" },
            { "pelrerex.switch.failed", "Server not switched" },
            { "pelrerex.switch.protocol.success", "Protocol switched" },
            { "pelrerex.switch.protocol.failed", "Protocol not switched" },
            { "pelrerex.change.settings.success", "Settings applied" },
            { "pelrerex.change.settings.failed", "Settings not applied" }
        };

        public MainForm(bool silentStart)
        {
            InitializeComponent();

            if (silentStart)
            {
                WindowState = FormWindowState.Minimized;
            }

            // While logged out, only the LoginForm's close handler ends the application.
            FormClosed += delegate { if (!_loggedOut) Application.Exit(); };

            foreach (var name in Results.Keys)
            {
                NotificationCenter.Instance.SubscribeToNotification(name, this, ShowResult);
            }

            PollWorker.Instance.RunWorkerCompleted += PollCompleted;
            // RunWorkerAsync throws on a busy worker, so a tick that finds the last poll still
            // running is skipped.
            PollTimer.Tick += delegate { if (!PollWorker.Instance.IsBusy) PollWorker.Instance.RunWorkerAsync(); };
            PollTimer.Start();
            if (!PollWorker.Instance.IsBusy) PollWorker.Instance.RunWorkerAsync();

            // The value is read before the handler is attached, so showing it does not write it
            // back to the registry helper.
            StartupCheck.Checked = _startupHelper.Enabled;
            StartupCheck.CheckedChanged += delegate { _startupHelper.Enabled = StartupCheck.Checked; };

            RefreshAccountList();
        }

        private IAccount SelectedAccount
        {
            get { return AccountListBox.SelectedIndex < 0 ? null : _shownAccounts[AccountListBox.SelectedIndex]; }
        }

        private void RefreshAccountList()
        {
            // The selection is kept by package id because clearing the items drops it. If the
            // package is still listed it is selected at its new row, otherwise row 0 is selected;
            // an empty list leaves the index at -1.
            var selected = SelectedAccount?.PackageID;
            AccountListBox.Items.Clear();
            _shownAccounts = Account.Instance.AccountList.ToList();

            foreach (var account in _shownAccounts)
            {
                AccountListBox.Items.Add($"{account.Name} ({EnumHelpers.GetEnumDescription(account.PreferredProtocol)})");
            }

            var index = _shownAccounts.FindIndex(x => x.PackageID == selected);
            AccountListBox.SelectedIndex = index < 0 && AccountListBox.Items.Count > 0 ? 0 : index;
        }

        private void ShowPackage()
        {
            var account = SelectedAccount;
            // With no selection the city list is empty, so the boxes are cleared instead of
            // failing.
            _serverSwitchInfo = new ServerSwitchInfo(account?.Cities ?? new List<City>());
            CountryBox.DataSource = _serverSwitchInfo.GetCountries();
            CountryBox.SelectedItem = account?.CurrentCity?.country;

            var openAccount = account as OpenAccount;
            // The clone keeps edits out of Account.Instance.open until an action sends them.
            _openSettings = openAccount == null ? null : (Open)Account.Instance.open.First(x => x.id == openAccount.PackageID).Clone();
            SwitchProtocolButton.Enabled = OpenSettingsGroup.Enabled = _openSettings != null;
            if (_openSettings == null) return;

            UdpCheck.Checked = _openSettings.udp;
            // These inputs range from 0 to 65535; a stored value outside that range throws here.
            MtuInput.Value = _openSettings.tun_mtu;
            MssInput.Value = _openSettings.mss;
            FragmentInput.Value = _openSettings.fragment;
            CipherInput.Text = _openSettings.cipher;
            TlsCheck.Checked = _openSettings.tls != null;
            ScrambleInput.Text = _openSettings.scramble;
            ScrambleWordInput.Text = _openSettings.scramble_word;
        }

        private void SwitchServer()
        {
            // The Switch button is disabled while the city box shows All, so a real city name is
            // expected here.
            var city = SelectedAccount.Cities.First(x => x.name == (string)CityBox.SelectedItem);

            RunAction((string)NetworkBox.SelectedItem == "All"
                ? new SwitchServer(SelectedAccount, city)
                : new SwitchServer(SelectedAccount, (string)NetworkBox.SelectedItem));
        }

        private void ApplyOpenSettings()
        {
            _openSettings.udp = UdpCheck.Checked;
            _openSettings.tun_mtu = (int)MtuInput.Value;
            _openSettings.mss = (int)MssInput.Value;
            _openSettings.fragment = (int)FragmentInput.Value;
            _openSettings.cipher = CipherInput.Text;
            // When checked, an existing key is kept or an empty one is set; when unchecked, the
            // key is cleared.
            _openSettings.tls = TlsCheck.Checked ? _openSettings.tls ?? "" : null;
            _openSettings.scramble = ScrambleInput.Text == "" ? null : ScrambleInput.Text;
            _openSettings.scramble_word = ScrambleWordInput.Text == "" ? null : ScrambleWordInput.Text;

            RunAction(new ChangeOpenSettings(_openSettings));
        }

        /// <summary>
        /// The thread is a background one, so it cannot keep the process open; the status text
        /// stays as it is until a result reaches ShowResult.
        /// </summary>
        private void RunAction(IAction action)
        {
            StatusText.Text = "Working...";
            new Thread(action.Process) { IsBackground = true }.Start();
        }

        private void ShowResult(Notification notification)
        {
            var account = notification.payload as IAccount;
            // For example, a Server switched notification whose payload is an account shows that
            // account's Name; any other payload is shown as its text.
            StatusText.Text = $"{Results[notification.name]}: {(account != null ? account.Name : notification.payload)}";
            RefreshAccountList();
        }

        private void PollCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            // Reading e.Result throws when the worker failed, so it is read only when there is no
            // error.
            var data = e.Error == null ? e.Result as PollData : null;
            if (data == null || _loggedOut) return;

            PollText.Text = $"{data.ip} ({data.city}, {data.country_name})  {data.news?.text}";
            RefreshAccountList();

            if (data.logout)
            {
                _loggedOut = true;
                PollTimer.Stop();
                var login = new LoginForm();
                login.FormClosed += delegate { Application.Exit(); };
                login.Show();
                Hide();
            }
        }

        /// <summary>
        /// Another instance broadcasts WM_SHOWME; setting and then clearing TopMost brings this
        /// window to the front without keeping it on top.
        /// </summary>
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

        private static T Place<T>(Control parent, T control, int x, int y, int width, string text = null) where T : Control
        {
            control.Location = new Point(x, y);
            control.Width = width;
            if (text != null) control.Text = text;
            parent.Controls.Add(control);
            return control;
        }

        /// <summary>
        /// The three combo boxes cascade: choosing a country fills the cities and choosing a city
        /// fills the networks, both from the _serverSwitchInfo set in ShowPackage.
        /// </summary>
        private void InitializeComponent()
        {
            SuspendLayout();
            AccountListBox = Place(this, new ListBox { Height = 108 }, 12, 12, 576, null);
            Place(this, new Label { AutoSize = true }, 12, 131, 0, "Server");
            CountryBox = Place(this, new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList }, 70, 128, 130);
            CityBox = Place(this, new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList }, 206, 128, 130);
            NetworkBox = Place(this, new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList }, 342, 128, 130);
            SwitchButton = Place(this, new Button(), 478, 127, 110, "Switch");
            SwitchProtocolButton = Place(this, new Button(), 12, 160, 150, "Switch protocol");
            StartupCheck = Place(this, new CheckBox(), 438, 162, 150, "Start at login");

            OpenSettingsGroup = Place(this, new GroupBox { Height = 110 }, 12, 194, 576, "OpenVPN settings");
            UdpCheck = Place(OpenSettingsGroup, new CheckBox(), 10, 22, 60, "UDP");
            Place(OpenSettingsGroup, new Label { AutoSize = true }, 80, 25, 0, "MTU");
            MtuInput = Place(OpenSettingsGroup, new NumericUpDown { Maximum = 65535 }, 115, 22, 70);
            Place(OpenSettingsGroup, new Label { AutoSize = true }, 195, 25, 0, "MSS");
            MssInput = Place(OpenSettingsGroup, new NumericUpDown { Maximum = 65535 }, 230, 22, 70);
            Place(OpenSettingsGroup, new Label { AutoSize = true }, 310, 25, 0, "Fragment");
            FragmentInput = Place(OpenSettingsGroup, new NumericUpDown { Maximum = 65535 }, 370, 22, 70);
            TlsCheck = Place(OpenSettingsGroup, new CheckBox(), 455, 22, 110, "TLS auth");
            Place(OpenSettingsGroup, new Label { AutoSize = true }, 10, 57, 0, "Cipher");
            CipherInput = Place(OpenSettingsGroup, new TextBox(), 60, 54, 110);
            Place(OpenSettingsGroup, new Label { AutoSize = true }, 180, 57, 0, "Scramble");
            ScrambleInput = Place(OpenSettingsGroup, new TextBox(), 240, 54, 90);
            Place(OpenSettingsGroup, new Label { AutoSize = true }, 340, 57, 0, "Word");
            ScrambleWordInput = Place(OpenSettingsGroup, new TextBox(), 380, 54, 90);
            ApplyButton = Place(OpenSettingsGroup, new Button(), 480, 78, 86, "Apply");

            StatusText = Place(this, new Label(), 12, 312, 576);
            PollText = Place(this, new Label(), 12, 334, 576);
            PollTimer = new System.Windows.Forms.Timer { Interval = 60000 };

            AccountListBox.SelectedIndexChanged += delegate { ShowPackage(); };
            CountryBox.SelectedIndexChanged += delegate { CityBox.DataSource = _serverSwitchInfo.GetCitiesFromCountry((string)CountryBox.SelectedItem); };
            CityBox.SelectedIndexChanged += delegate
            {
                NetworkBox.DataSource = _serverSwitchInfo.GetNetworksFromCity((string)CityBox.SelectedItem);
                SwitchButton.Enabled = (string)CityBox.SelectedItem != "All";
            };
            SwitchButton.Click += delegate { SwitchServer(); };
            SwitchProtocolButton.Click += delegate { RunAction(new ChangeOpenProtocol((OpenAccount)SelectedAccount)); };
            ApplyButton.Click += delegate { ApplyOpenSettings(); };

            ClientSize = new Size(600, 360);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            Name = "MainForm";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "PelreRex Client";
            ResumeLayout(false);
        }
    }
}
