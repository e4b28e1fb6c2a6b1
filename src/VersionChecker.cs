/*
 * Compares version strings and reads or writes string values under
 * HKCU\Software\Classes\<registryName>. Neither registry method creates keys: reading from a
 * missing key gives null, and writing to one does nothing.
 */
using System;
using Microsoft.Win32;

namespace UpdaterUtils
{
    public static class VersionChecker
    {
        public static bool CanUpdate(string clientVer, string latestVer, out string message)
        {
            // System.Version throws on null or malformed text such as "1.2.x" and needs two to
            // four numeric parts.
            var clientVersion = new Version(clientVer);
            var latestVersion = new Version(latestVer);
            // Any difference counts as an update, even an older latest version: "2.0" against
            // "1.9" returns true, and "1.0" differs from "1.0.0".
            if (clientVersion != latestVersion)
            {
                message = "New Version is Available Now. Please Update your Application.";
                return true;
            }
            else
            {
                message = "";
                return false;
            }
        }

        public static string GetAppVersion(string key, string registryName)
        {
            // The keys are opened for writing even though this method only reads.
            using (RegistryKey software = Registry.CurrentUser.OpenSubKey("Software", true))
            using (RegistryKey classes = software.OpenSubKey("Classes", true))
            using (RegistryKey registryKey = classes.OpenSubKey(registryName,  true))
                return registryKey != null ? registryKey.GetValue(key)?.ToString() : null;
        }
        public static void SetSetting(string version, string key, string registryName)
        {
            using (RegistryKey software = Registry.CurrentUser.OpenSubKey("Software", true))
            using (RegistryKey classes = software.OpenSubKey("Classes", true))
            using (RegistryKey registryKey = classes.OpenSubKey(registryName,  true))
                if (registryKey != null)
                    registryKey.SetValue(key, version);
        }
    }
}
