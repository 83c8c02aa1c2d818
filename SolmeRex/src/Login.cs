/*
 * Logs in against the login/ endpoint, either with an API key or with email and password, and
 * reports the outcome through Success and Error. Both constructors post the credentials with the
 * current API version and 120 as the last Post argument, then check the status code, then the
 * server's success flag, and only then pass the Account to ProcessLoginAccountObject. That method
 * generates the account and stores it as the shared Account instance and in Settings. When
 * AccountList has entries, it also removes older helper and service executables, refreshes the
 * instance, records the API version and sets Success.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;

namespace SolmeRex
{
    public class Login
    {
        /// <summary>
        /// Set only after the account was generated, stored and found to have entries; an empty
        /// AccountList leaves both Success false and Error null, so callers should test Success.
        /// </summary>
        public bool Success;
        public string Error;
        public bool ServiceInstallationPending;
        readonly Settings _settings = Settings.Instance;
        public bool UpdateAvailable=false;

        public Login(string api_key = null)
        {
            DIPInterface dipInterface = DIPInterface.Instance;
            var method = "login/";
            var postParams = new Dictionary<string, object> {
                { "key", api_key },
                { "version", StrongConstants.CURRENT_API_VERSION }
            };

            // Any status other than 200 is reported as the servers being down, whatever the body
            // held.
            var res = dipInterface.Post(method, postParams, typeof(Account), 120);

            if (res.StatusCode != 200)
            {
                Error = "Authentication servers are currently down. Please wait a minute and try again.";
            }
            else
            {
                // A payload whose success flag is false carries the server's own message. A null
                // payload goes on to processing, where Generate throws and the generation error is
                // reported.
                if (res.Payload != null && ((Account)res.Payload).success == false)
                {
                    Error = ((Account)res.Payload).error;
                }
                else
                {
                    // Covers failures outside ProcessLoginAccountObject's own try, such as a null
                    // AccountList or an exception from UpdateInstance.
                    try
                    {

                        ProcessLoginAccountObject((Account)res.Payload);
                    }
                    catch
                    {
                        Error = "Error occured during login data processing.";
                    }
                }
            }

        }



        /// <summary>
        /// Same flow as the key constructor, with email and password sent in place of the key.
        /// </summary>
        public Login(string email = null, string password = null)
        {
            DIPInterface dipInterface = DIPInterface.Instance;
            var method = "login/";
            var postParams = new Dictionary<string, object> {
                { "email", email },
                { "password", password },
                { "version", StrongConstants.CURRENT_API_VERSION }
            };

            var res = dipInterface.Post(method, postParams, typeof(Account), 120);

            if (res.StatusCode != 200)
            {
                Error = "Authentication servers are currently down. Please wait a minute and try again.";
            }
            else
            {
                if (res.Payload != null && ((Account)res.Payload).success == false)
                {
                    Error = ((Account)res.Payload).error;
                }
                else
                {
                    try
                    {

                        ProcessLoginAccountObject((Account)res.Payload);
                    }
                    catch
                    {
                        Error = "Error occured during login data processing.";
                    }
                }
            }
        }


        void ProcessLoginAccountObject(Account account)
        {
            try
            {
                // Runs before the account is published, so a failure here leaves Account.Instance
                // and Settings untouched.
                account.Generate();

                Account.Instance.SetInstance(account);


                // The Settings.account setter takes the account's dips as servers and rewrites the
                // settings file.
                _settings.account = account;
            }
            catch(Exception)
            {
                Error = "Error occured during login data generation.";

                return;
            }

            // The account is stored even when its list is empty, but only a non-empty list counts
            // as success.
            if (account.AccountList.Count != 0)
            {
                MigrateServiceAndHelper();

                Account.Instance.UpdateInstance(account);

                _settings.SavedApiVersion = StrongConstants.CURRENT_API_VERSION;

                Success = true;
            }
        }

        /// <summary>
        /// Deletes StrongHelper.exe, then uninstalls and deletes StrongService.exe from the current
        /// directory. Each step swallows its own errors, so login doesn't fail on them.
        /// </summary>
        void MigrateServiceAndHelper()
        {
            if (File.Exists("StrongHelper.exe"))
            {
                try
                {
                    File.Delete("StrongHelper.exe");
                }
                catch
                {

                }
            }

            if (File.Exists("StrongService.exe"))
            {
                try
                {
                    // Waiting for the uninstall process to exit lets the delete run after it has
                    // finished. Process.Start can return null, hence the null-conditional call.
                    var uninstallService = Process.Start("StrongService.exe", "--uninstall");

                    uninstallService?.WaitForExit();

                    File.Delete("StrongService.exe");
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
