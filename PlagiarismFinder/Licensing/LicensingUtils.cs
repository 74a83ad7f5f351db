/*
 * Builds a machine identifier by hashing the machine GUID, the computer name and the processor
 * string with SHA-256.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

namespace PlagiarismFinder.Licensing
{
    public static class LicensingUtils
    {
        /// <summary>
        /// A stable id of this computer: a hash of Windows' machine GUID, the machine name and the
        /// processor.
        /// </summary>
        public static string GetHardwareId()
        {
            string machineGuid = null;
            // The 64-bit view gives a 32-bit process the same GUID as a 64-bit one, and a missing
            // value stays null, which Join writes as empty.
            using (var key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).OpenSubKey(@"SOFTWARE\Microsoft\Cryptography"))
            {
                if (key != null)
                {
                    machineGuid = key.GetValue("MachineGuid") as string;
                }
            }

            // The parts are joined as "guid|name|processor".
            string source = String.Join("|", machineGuid, Environment.MachineName, Environment.GetEnvironmentVariable("PROCESSOR_IDENTIFIER"));
            using (var sha = SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(source));
                // Only the first 16 of 32 hash bytes are kept, giving 32 upper-case hex digits.
                return BitConverter.ToString(hash, 0, 16).Replace("-", String.Empty);
            }
        }
    }
}
