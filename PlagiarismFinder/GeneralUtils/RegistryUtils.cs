/*
 * Reads and writes the e-mail and licence key as string values of one current-user registry key.
 * Reads never fail on a missing key or value and give an empty string instead.
 */
using System.Reflection;
using Microsoft.Win32;

namespace PlagiarismFinder.GeneralUtils
{
    /// <summary>
    /// The licence the user entered, kept in the program's key of the current user's registry.
    /// </summary>
    public static class RegistryUtils
    {
        /// <summary>
        /// The key sits under HKEY_CURRENT_USER, so each Windows user keeps their own licence
        /// entry.
        /// </summary>
        private const string ProgramKey = @"Software\PlagiarismFinder";

        public static string GetEmail()
        {
            return GetValue("Email");
        }

        public static void SetEmail(string email)
        {
            SetValue("Email", email);
        }

        public static string GetLicenseKey()
        {
            return GetValue("LicenseKey");
        }

        public static void SetLicenseKey(string licenseKey)
        {
            SetValue("LicenseKey", licenseKey);
        }

        /// <summary>
        /// The program's version, dotted digits such as 1.0.0.0.
        /// </summary>
        public static string GetCurrentVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        private static string GetValue(string name)
        {
            using (var key = Registry.CurrentUser.OpenSubKey(ProgramKey))
            {
                // A missing key, a missing value or a non-string value all give an empty string.
                return key == null ? string.Empty : (key.GetValue(name) as string ?? string.Empty);
            }
        }

        private static void SetValue(string name, string value)
        {
            // CreateSubKey opens the key for writing, creating it if needed, and a null value is
            // stored as an empty string.
            using (var key = Registry.CurrentUser.CreateSubKey(ProgramKey))
            {
                key.SetValue(name, value ?? string.Empty);
            }
        }
    }
}
