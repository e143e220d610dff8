/*
 * Computes a device name and a stable device identifier for this machine. The identifier does not
 * depend on user or session, so the same machine gives the same value each time.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Jalvavia.AddIn.Services
{
    public sealed class DeviceIdentityService
    {
        public string GetDeviceName()
        {
            // Returns the Windows machine name, with a fallback text if it is null.
            return Environment.MachineName ?? "UnknownDevice";
        }

        /// <summary>
        /// Joins the Windows MachineGuid, the machine name and a fixed suffix with '|' and hashes
        /// the UTF-8 bytes with SHA-256. The 32 hash bytes become 64 lowercase hex characters.
        /// Renaming the machine changes the result.
        /// </summary>
        public string GetDeviceId()
        {
            string rawIdentity = $"{TryGetMachineGuid()}|{Environment.MachineName}|Picasso";

            using (SHA256 sha256 = SHA256.Create())
            {
                byte[] hashBytes = sha256.ComputeHash(Encoding.UTF8.GetBytes(rawIdentity));
                StringBuilder builder = new StringBuilder(hashBytes.Length * 2);

                foreach (byte item in hashBytes)
                {
                    builder.Append(item.ToString("x2"));
                }

                return builder.ToString();
            }
        }

        /// <summary>
        /// Reads MachineGuid from HKLM\SOFTWARE\Microsoft\Cryptography. A missing key, a blank
        /// value or any exception gives a fixed fallback text instead, so the ID then rests on the
        /// machine name alone.
        /// </summary>
        private static string TryGetMachineGuid()
        {
            try
            {
                using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography"))
                {
                    string value = key?.GetValue("MachineGuid") as string;

                    if (!string.IsNullOrWhiteSpace(value))
                    {
                        return value;
                    }
                }
            }
            catch
            {
            }

            return "unknown-machine-guid";
        }
    }
}
