/*
 * Persisted application settings, held as a lazily loaded singleton backed by a JSON file in the
 * .pelrerex folder under ApplicationData. Instance deserializes the file once, fills in missing
 * server, port and protocol lists, and counts a launch; any failure builds fresh defaults through
 * ResetSettings instead. SaveSettings deletes any existing file first and writes a new one only
 * when Reset is off and the held account has an email, so settings without such an account leave
 * no file. Setting account always takes its server list, but keeps the account only when Save is
 * on.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;

using SolmeRex.Supporting;

using Newtonsoft.Json;

#endregion

namespace SolmeRex
{
    internal class Settings
    {
        [JsonIgnore] private static Settings instance;

        /// <summary>
        /// Serialized, so a saved account reloads with the settings; set through the account
        /// property, whose setter decides whether it is kept.
        /// </summary>
        [JsonProperty("account")] private Account _account;

        [JsonProperty("save")] public bool Save;

        [JsonProperty("update")] public bool Update;

        [JsonProperty("email")] public string Email;

        [JsonProperty("key")] public string Key;

        [JsonProperty("debug")] public bool Debug;

        [JsonProperty("beta")] public bool Beta;

        [JsonProperty("servers")]
        public List<DipServer> Servers;

        [JsonProperty("ports")]
        public List<int> Ports;

        [JsonProperty("defaultPackage")]
        public int DefaultPackage;

        [JsonProperty("autoConnectAccountId")]
        public int AutoConnectAccountId;

        [JsonProperty("vpnBlocker")]
        public bool VpnBlocker;

        [JsonProperty("vpnBlockerPptp")]
        public bool VpnBlockerPptp;

        [JsonProperty("ignoreVersion")] public string IgnoreVersion;

        [JsonProperty("mss")] public int Mss;

        [JsonProperty("timeout")] public int Timeout;

        [JsonProperty("lzo")] public string Lzo;

        [JsonProperty("verb")] public int Verb;

        [JsonProperty("proto")] public string Proto;

        [JsonProperty("first")] public bool First;

        [JsonProperty("notify")] public bool Notify;

        [JsonProperty("background_notify")] public bool BackgroundNotify;

        [JsonProperty("reset")] public bool Reset;

        [JsonProperty("times_launched")]
        public int TimesLaunched;

        [JsonProperty("times_connected")]
        public int TimesConnected;

        [JsonProperty("show_switch_warning")]
        public bool SwitchWarning;

        [JsonProperty("privacy")]
        public bool Privacy;

        [JsonProperty("killswitch")]
        public bool Killswitch;

        [JsonProperty("ipv6_leak_protection")]
        public bool Ipv6LeakProtection;

        [JsonProperty("dns_leak_protection")]
        public bool DnsLeakProtection;

        /// <summary>
        /// Starts empty and is not null once Instance or ResetSettings has run.
        /// </summary>
        [JsonProperty("preferredProtocols")]
        public Dictionary<int, VPNProtocol> preferredProtocols;

        [JsonProperty("saved_api_version")]
        public int SavedApiVersion;

        [JsonProperty("seconds_connected")]
        public double SecondsConnected;

        /// <summary>
        /// Kept out of the JSON file.
        /// </summary>
        [JsonIgnore]
        public Dictionary<string, Tuple<string, string>> DnsServers;

        [JsonIgnore]
        public Account account
        {
            get
            {
                return _account;
            }

            // A null value clears the account. A non-null value always replaces Servers with its
            // dips, but is stored with its email and key only when Save is on. With Save off, the
            // earlier account stays in place. Either way, the file is then rewritten.
            set
            {
                if (value != null)
                {
                    Servers = value.dips;

                    if (Save)
                    {
                        _account = value;

                        Email = _account.email;
                        Key = _account.key;
                    }
                }
                else
                {
                    _account = null;
                }

                SaveSettings();
            }
        }

        [JsonIgnore]
        public TimeSpan TimeConnected
        {
            get
            {
                return TimeSpan.FromSeconds(SecondsConnected);
            }

            set
            {
                SecondsConnected = value.TotalSeconds;
            }
        }

        /// <summary>
        /// Private, so other code goes through Instance. It sets the leak-protection and warning
        /// defaults and the DNS choices; most other defaults come from ResetSettings.
        /// </summary>
        private Settings()
        {
            SwitchWarning = true;
            Privacy = false;
            Killswitch = false;
            Ipv6LeakProtection = true;
            DnsLeakProtection = true;
            SavedApiVersion = 0;


            // The first entry has both addresses null; the others pair a primary and a secondary
            // address.
            DnsServers = new Dictionary<string, Tuple<string, string>>
            {
                { SolmeRex.Resources.Strings.StrongDNS, new Tuple<string, string>(null, null) },
                { "Google Public DNS", new Tuple<string, string>("8.8.8.8", "8.8.4.4") },
                { "Level3", new Tuple<string, string>("209.244.0.3", "209.244.0.4") }
            };
        }

        private static bool CanWriteTo(string folderPath)
        {
            try
            {
                Directory.GetAccessControl(folderPath);

                return true;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }

        public static Settings Instance
        {
            // Program reads it on a thread of its own too, and a second reader could find the
            // file deleted by the first one's SaveSettings.
            [MethodImpl(MethodImplOptions.Synchronized)]
            get
            {
                // Loaded once; later reads return the same object.
                if (instance == null)
                {
                    try
                    {
                        // A missing file or bad JSON lands in the catch below, which starts again
                        // from defaults.
                        var data = File.ReadAllText(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData).Combine(".pelrerex", "settings"));
                        // A file holding only null gives a null instance, so the next line throws
                        // and the catch resets.
                        instance = JsonConvert.DeserializeObject<Settings>(data);
                        // Runs before the defaults below are filled in and before the launch count
                        // rises, so any file written here lacks those changes. It may also leave
                        // no file at all.
                        instance.SaveSettings();

                        if (instance.Servers == null || instance.Servers.Count == 0)
                        {
                            instance.Servers = new List<DipServer>
                            {
                                new DipServer("server1.example", 1.0f),
                                new DipServer("server2.example", 2.0f),
                                new DipServer("server3.example", 3.0f)
                            };
                        }

                        if (instance.Ports == null)
                        {
                            instance.Ports = new List<int> { 53, 123, 268, 443, 500, 518, 547, 812, 1029, 1289, 2672, 8181, 8292, 5522, 3306 };
                        }

                        if (instance.preferredProtocols == null)
                        {
                            instance.preferredProtocols = new Dictionary<int, VPNProtocol>();
                        }

                        // Counted in memory only; it reaches disk at the next SaveSettings.
                        instance.TimesLaunched++;
                    }
                    catch (Exception exc)
                    {
                        Console.WriteLine(exc.ToString());
                        // Any failure, even after a partial load, replaces the instance. A fresh
                        // Settings has no account, so ResetSettings deletes any existing file and
                        // writes none.
                        instance = new Settings();
                        instance.ResetSettings();
                    }
                }

                return instance;
            }
        }

        /// <summary>
        /// Creates the .pelrerex folder if needed, restores defaults and saves. It leaves the
        /// account, Email, Key, AutoConnectAccountId, IgnoreVersion and both leak-protection flags
        /// unchanged.
        /// </summary>
        public void ResetSettings()
        {
            if (!Directory.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ".pelrerex")))
            {
                Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ".pelrerex"));
            }

            Servers = new List<DipServer>() {
                new DipServer("server1.example", 1.0f),
                new DipServer("server2.example", 2.0f),
                new DipServer("server3.example", 3.0f)
            };

            Ports = new List<int> { 53, 123, 268, 443, 500, 518, 547, 812, 1029, 1289, 2672, 8181, 8292, 5522, 3306 };

            Save = true;
            Update = true;
            Beta = false;
            DefaultPackage = 0;

            preferredProtocols = new Dictionary<int, VPNProtocol>();

            VpnBlocker = false;
            VpnBlockerPptp = false;

            Mss = 1450;
            Timeout = 15;
            Lzo = "adaptive";
            Verb = 4;
            Proto = "tier";
            // Marks this as a first run, with this run counted as launch 1.
            First = true;
            TimesLaunched = 1;
            TimesConnected = 0;
            SecondsConnected = 0;
            Notify = true;
            BackgroundNotify = true;
            Reset = false;
            Debug = false;
            SwitchWarning = true;
            Privacy = false;
            Killswitch = false;
            SavedApiVersion = 0;

            SaveSettings();
        }

        /// <summary>
        /// Serializes before touching the file, then deletes any existing file while swallowing
        /// errors, and writes a new one only when Reset is false and the current account has an
        /// email. For example, after the account is set to null, the old file is deleted and
        /// nothing is written.
        /// </summary>
        public void SaveSettings()
        {
            var json = JsonConvert.SerializeObject(this);

            try
            {
                if (File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData).Combine(".pelrerex", "settings")))
                {
                    File.Delete(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData).Combine(".pelrerex", "settings"));
                }
            }
            catch (Exception)
            {
            }

            // Because the delete has already happened, returning here leaves no settings file
            // rather than the previous one.
            if (Reset || account?.email == null)
            {
                return;
            }

            // Unlike the delete, a write failure here is not caught and reaches the caller.
            File.WriteAllText(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData).Combine(".pelrerex", "settings"), json);
        }

        /// <summary>
        /// Adds to the running total through TimeConnected; the new total isn't on disk until
        /// SaveSettings runs.
        /// </summary>
        public void AddTime(TimeSpan time)
        {
            TimeConnected = TimeConnected.Add(time);
        }
    }
}
