/*
 * Supplies two strings for the client: its own file version and a short Windows name. Each is
 * worked out on the first request and kept in a private static property. Later calls return the
 * stored value without reading the file or the OS again. ClientVersion takes the FileVersion of
 * the executing assembly's file and passes it through BuildStripper when it carries a '+' suffix.
 * WindowsVersion maps Environment.OSVersion through GetOSVersion's table of platform and version
 * numbers.
 */
using System;
using System.Diagnostics;
using System.Reflection;

namespace Common
{
    public class VersionUtilities
    {
        private static string CLIENT_VERSION { get; set; }
        private static string WINDOWS_NICE_NAME { get; set; }

        public static string ClientVersion()
        {
            // A null value means the version has not been read yet; once stored, the result is
            // never worked out again.
            if(CLIENT_VERSION == null)
            {
                CLIENT_VERSION = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
                // For example, a FileVersion of 1.4.2+abc is stored as 1.4.2.
                if(CLIENT_VERSION.Contains("+"))
                {
                    CLIENT_VERSION = BuildStripper(CLIENT_VERSION);
                }
            }
            return CLIENT_VERSION;
        }

        /// <summary>
        /// This is true for every 5.x version, which GetOSVersion names Win2000 (5.0) or XP (5.1
        /// and 5.2).
        /// </summary>
        public static bool IsWindowsXP => Environment.OSVersion.Version.Major == 5;

        public static string WindowsVersion()
        {
            return WINDOWS_NICE_NAME ?? (WINDOWS_NICE_NAME = GetOSVersion());
        }

        public static string BuildStripper(string input)
        {
            if(input.Contains("+"))
            {
                // Removes everything from the first '+' to the end: for 1.4.2+abc the '+' is at
                // index 5 and the count is 9 - 5 = 4, which leaves 1.4.2.
                return input.Remove(input.IndexOf("+", StringComparison.Ordinal), input.Length - input.Substring(0,input.IndexOf("+")).Length);
            }
            return input;
        }

        private static string GetOSVersion()
        {
            var version = Environment.OSVersion;
            // Any major or minor number without its own case breaks out to Unknown; for example,
            // Win32NT 6.3 gives Unknown.
            switch(version.Platform)
            {
                case PlatformID.Win32S:
                    return "Win 3.1";
                case PlatformID.Win32Windows:
                    switch(version.Version.Minor)
                    {
                        case 0:
                            return "Win95";
                        case 10:
                            return "Win98";
                        case 90:
                            return "WinME";
                    }
                    break;
                case PlatformID.Win32NT:
                    switch(version.Version.Major)
                    {
                        case 3:
                            return "NT 3.51";
                        case 4:
                            return "NT 4.0";
                        case 5:
                            switch(version.Version.Minor)
                            {
                                case 0:
                                    return "Win2000";
                                case 1:
                                    return "XP";
                                case 2:
                                    return "XP";
                            }
                            break;
                        case 6:
                            switch(version.Version.Minor)
                            {
                                case 0:
                                    return "Vista";
                                case 1:
                                    return "Win7";
                                case 2:
                                    return "Win8";
                            }
                            break;
                        case 10:
                            return "Windows 10";
                    }
                    break;
                case PlatformID.WinCE:
                    return "Win CE";
            }
            return "Unknown";
        }
    }
}
