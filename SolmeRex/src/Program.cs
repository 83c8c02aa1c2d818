/*
 * Starts the client as a single instance. The first process hooks crash logging and DotRas loading
 * and starts the crash report upload on a background thread. It then opens the main window from
 * the saved account, or the login window when the saved account cannot be used. A later process
 * only broadcasts WM_SHOWME so that the running one comes forward. Both paths then try to delete
 * the DisabledComponents value of the Tcpip6 service.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Permissions;
using System.Threading;
using System.Windows.Forms;

using CommandLineParser.Exceptions;

using CommandLineParser;

using CrashReporter;

using Microsoft.Win32;

#endregion

namespace SolmeRex
{
    internal static class Program
    {
        private static AppDomain _appDomain = null;

        /// <summary>
        /// The mutex is created already owned; in a process that did not create it, the zero-wait
        /// WaitOne below fails at once.
        /// </summary>
        private static readonly Mutex _mutex = new Mutex(true, "{373DDBF9-764A-4951-9D83-182701807C28}");

        private static KatastrofaReport _katastrofa;

        /// <summary>
        ///     The main entry point for the application.
        /// </summary>
        [STAThread]
        [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.ControlAppDomain)]
        private static void Main(string[] args)
        {
            // keep the lock from being gc'd 
            GC.KeepAlive(_mutex);

            if (_mutex.WaitOne(TimeSpan.Zero, true))
            {
                _appDomain = AppDomain.CurrentDomain;
                _appDomain.UnhandledException += _appDomain_UnhandledException;
                _appDomain.AssemblyResolve += AppDomainOnAssemblyResolve;

                var descriptionAttributes = (AssemblyDescriptionAttribute)Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false)[0];
                _katastrofa = new KatastrofaReport(descriptionAttributes.Description);

                try
                {
                    // The upload runs on its own thread so startup does not wait for it; only if
                    // that thread cannot start does the upload run inline.
                    new Thread(() => { _katastrofa.UploadToEndpoint(DIPInterface.Instance.GetBestServer()); }).Start();
                }
                catch (Exception)
                {
                    _katastrofa.UploadToEndpoint(DIPInterface.Instance.GetBestServer());
                }

                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                
                // A saved account needs a key, an email and the current API version; otherwise the
                // user logs in again.
                if (
                        Settings.Instance.account != null
                        && !string.IsNullOrEmpty(Settings.Instance.account.key)
                        && Settings.Instance.account.email != null
                        && Settings.Instance.SavedApiVersion == StrongConstants.CURRENT_API_VERSION
                 )
                {
                    // Generate fills AccountList from the saved packages right away, so the main
                    // window lists them before the first poll answers.
                    Account.Instance.SetInstance(Settings.Instance.account);
                    Account.Instance.Generate();

                    Account.Instance.Offline = true;


                    var parser = new CommandLineParser.CommandLineParser();
                    var target = new ParsingTarget();
                    parser.ExtractArgumentAttributes(target);

                    // A command line that the parser rejects still starts the window, just not
                    // minimized.
                    try
                    {
                        parser.ParseCommandLine(args);

                        Application.Run(new Forms.MainForm(target.SilentStart));
                    }
                    catch (CommandLineException)
                    {
                        Application.Run(new Forms.MainForm(false));
                    }
                }
                else
                {                    
                    Application.Run(new LoginForm());
                }
            }
            else
            {
                // The running instance's MainForm.WndProc catches this message and restores its
                // window.
                Win32API.PostMessage((IntPtr)Win32API.HWND_BROADCAST,
                  Win32API.WM_SHOWME, IntPtr.Zero, IntPtr.Zero);
            }

            // This runs after the message loop ends or after the broadcast; a missing key, a
            // missing value or a lack of write permission is ignored.
            try
            {
                var path = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\Tcpip6\Parameters", true);
                path?.DeleteValue("DisabledComponents");
            }
            catch
            {

            }
        }

        private static Assembly AppDomainOnAssemblyResolve(object sender, ResolveEventArgs args)
        {
            // Only DotRas is redirected: 5.x loads DotRasXP.dll, 6.0 loads DotRasV.dll, and
            // anything else, such as 6.1, loads DotRas7.dll from the start folder.
            if (args.Name.Contains("DotRas"))
            {
                var osVersion = "7";

                switch (Environment.OSVersion.Version.Major)
                {
                    case 5:
                        osVersion = "XP";
                        break;
                    case 6:
                        if (Environment.OSVersion.Version.Minor == 0)
                        {
                            osVersion = "V";
                        }
                        break;
                }

                var path = Path.Combine(Application.StartupPath, $"DotRas{osVersion}.dll");
                
                return Assembly.LoadFile(path);
            }

            // Returning null lets the runtime's normal load failure go ahead for all other
            // assembly names.
            return null;
        }

        private static void _appDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // The log line is written first, so the exception is recorded even if building or
            // saving the report fails.
            Logger.Log.Instance.WriteToLog("Exception: " + e.ExceptionObject);

            var exception = (Exception)e.ExceptionObject;

            var katastrofaObject = new KatastrofaObject(exception, new Dictionary<string, string>
            {
                {"Came from", "CurrentDomainUnhandledException"}
            });

            _katastrofa.AddToReport(katastrofaObject);

            _katastrofa.CommitToDisk();
        }
    }
}
