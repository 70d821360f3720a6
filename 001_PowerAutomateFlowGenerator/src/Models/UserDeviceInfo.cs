/*
 * Holds details of a user's machine: host, machine and user names, local and public IP, MAC
 * address, OS and its bitness, and processor count.
 */
using System;

namespace PowerAutomateFlowGenerator.Models
{
    public class UserDeviceInfo
    {
        public string HostName { get; set; }
        public string IPAddress { get; set; }
        public string PublicIPAddress { get; set; }
        public string MachineName { get; set; }
        public string UserName { get; set; }
        public string MACAddress { get; set; }
        public string OperatingSystem { get; set; }
        public bool Is64BitOS { get; set; }
        public int ProcessorCount { get; set; }

    }
}
