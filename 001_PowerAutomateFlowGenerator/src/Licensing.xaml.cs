/*
 * Builds a machine fingerprint from hardware identifiers and keeps an in-memory table of randomly
 * generated license keys, each with its own expiry. GenerateUID hashes the app name together with
 * processor, motherboard and system-volume identifiers into four hyphen-separated groups. Each WMI
 * lookup falls back to an empty string on any failure. The generate button adds a random
 * 25-character key valid for one month to _licenses. IsKeyValid accepts a key only if it is in
 * that table and has not expired. The table lives only as long as this window instance.
 */
using System;
using System.Management;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Linq;
using System.Collections.Generic;

namespace PowerAutomateFlowGenerator
{
    public partial class Licensing : Window
    {
        /// <summary>
        /// Maps each generated key string to its License; entries are added only by
        /// btnGenerateLicenseButton_Click and nothing removes them.
        /// </summary>
        private readonly Dictionary<string, License> _licenses = new Dictionary<string, License>();
        public Licensing()
        {
            string appName = "Powerbiiq";
            string UID = GenerateUID(appName);
            InitializeComponent();
        }
        public static string GenerateUID(string appName)
        {
            // A failed hardware lookup adds an empty string, so the hash still runs but draws on
            // fewer inputs.
            string text = appName + GetProcessorId() + GetMotherboardID() + GetDiskVolumeSerialNumber();
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            MD5CryptoServiceProvider mD5CryptoServiceProvider = new MD5CryptoServiceProvider();
            // MD5 yields 16 bytes, split into four 4-byte words at offsets 0, 4, 8 and 12. Each
            // word is passed to BASE36.Encode, and the four results are joined with hyphens.
            byte[] array = mD5CryptoServiceProvider.ComputeHash(bytes);
            string arg = BASE36.Encode(BitConverter.ToUInt32(array, 0));
            string arg2 = BASE36.Encode(BitConverter.ToUInt32(array, 4));
            string arg3 = BASE36.Encode(BitConverter.ToUInt32(array, 8));
            string arg4 = BASE36.Encode(BitConverter.ToUInt32(array, 12));
            return string.Format("{0}-{1}-{2}-{3}", arg, arg2, arg3, arg4);
        }
        private static string GetDiskVolumeSerialNumber()
        {
            try
            {
                // Only the C: logical disk is queried; a missing drive or null property throws,
                // and the catch returns empty.
                ManagementObject managementObject = new ManagementObject("Win32_LogicalDisk.deviceid=\"c:\"");
                managementObject.Get();
                return managementObject["VolumeSerialNumber"].ToString();
            }
            catch
            {
                return string.Empty;
            }
        }
        private static string GetProcessorId()
        {
            try
            {
                ManagementObjectSearcher managementObjectSearcher = new ManagementObjectSearcher(new SelectQuery("Select ProcessorId From Win32_processor"));
                ManagementObjectCollection managementObjectCollection = managementObjectSearcher.Get();
                string text = string.Empty;
                // Only the first processor returned is used, because the loop breaks after one
                // read. An empty result set leaves the text empty.
                foreach (ManagementBaseObject managementBaseObject in managementObjectCollection)
                {
                    ManagementObject managementObject = (ManagementObject)managementBaseObject;
                    text = managementObject["ProcessorId"].ToString();
                    break;
                }
                return text;
            }
            catch
            {
                return String.Empty;
            }
        }
        private static string GetMotherboardID()
        {
            try
            {
                ManagementObjectSearcher managementObjectSearcher = new ManagementObjectSearcher(new SelectQuery("Select SerialNumber From Win32_BaseBoard"));
                ManagementObjectCollection managementObjectCollection = managementObjectSearcher.Get();
                string text = string.Empty;
                foreach (ManagementBaseObject managementBaseObject in managementObjectCollection)
                {
                    ManagementObject managementObject = (ManagementObject)managementBaseObject;
                    // A null SerialNumber makes ToString throw, and the catch turns that into an
                    // empty string.
                    text = managementObject["SerialNumber"].ToString();
                    break;
                }
                return text;
            }
            catch
            {
                return String.Empty;
            }
        }
        private void btnActivateLicenseKeyButton_Click(object sender, RoutedEventArgs e)
        {
            string key = string.Empty;
            if (IsKeyValid(key))
            {
                MessageBox.Show("Activation successful!");
            }
            else
            {
                MessageBox.Show("Invalid license key!");
            }
        }
        private bool IsKeyValid(string key)
        {
            // ContainsKey is checked first so the indexer never throws for an unknown key.
            return _licenses.ContainsKey(key) && _licenses[key].IsValid();
        }
        private void btnGenerateLicenseButton_Click(object sender, RoutedEventArgs e)
        {
            string key = GenerateLicenseKey();
            // Dictionary.Add throws on a duplicate key, so a repeated random key would raise an
            // exception from this handler.
            _licenses.Add(key, new License(DateTime.Now.AddMonths(1)));  // Sets a 1-month validity for the new license
            MessageBox.Show("New license generated: " + key);
        }
        private string GenerateLicenseKey()
        {
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
            var randomBytes = new byte[25];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(randomBytes);
            }
            // Each random byte is mapped into the 36-character alphabet by remainder. For example,
            // byte 200 gives 200 % 36 = 20, which is 'U'.
            return new string(randomBytes.Select(b => chars[b % chars.Length]).ToArray());
        }
    }
    public class License
    {
        public DateTime ExpiryDate { get; private set; }

        public License(DateTime expiryDate)
        {
            ExpiryDate = expiryDate;
        }

        public bool IsValid()
        {
            // Uses local time with a strict comparison, so a license stops being valid at the
            // exact expiry instant.
            return DateTime.Now < ExpiryDate;
        }
    }

}
