/*
 * Turns start-at-login on or off for the current user by adding or removing a value named after
 * the product under the Run registry key.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;

namespace SolmeRex
{
    public class RegistryStartupHelper : IStartupHelper
    {
        /// <summary>
        /// Opened writable in the constructor and closed by the finalizer.
        /// </summary>
        private readonly RegistryKey _runKey;

        public RegistryStartupHelper()
        {
            _runKey = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true);
        }

        ~RegistryStartupHelper()
        {
            _runKey?.Close();
        }

        /// <summary>
        /// Reads true if any value name contains the product name, so a longer name that includes
        /// it also counts. Setting the state it already has does nothing; enabling stores the
        /// quoted executable path followed by --silent.
        /// </summary>
        public bool Enabled
        {
            get
            {
                return _runKey != null && _runKey.GetValueNames().Any(programName => programName.Contains(Application.ProductName));
            }
            set
            {
                if (value == Enabled) return;

                if (value)
                {
                    _runKey.SetValue(Application.ProductName, string.Format("\"{0}\" --silent", Application.ExecutablePath));
                }
                else
                {
                    _runKey.DeleteValue(Application.ProductName, false);
                }
            }
        }
    }
}
