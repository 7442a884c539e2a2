/*
 * Collects machine details for diagnostics: the log folder as an in-memory zip, host names and
 * addresses, the MAC address of an active network interface, and the installed version from the
 * INI file. LogUploader combines the zip, machine name and version into each upload, while the
 * service's OnStart logs the names, addresses and interfaces. Each call queries the system afresh;
 * nothing is cached between calls.
 */
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Collections.Generic;
using Ionic.Zlib;
using System;
using System.Linq;

namespace Bravevex.Endoscopy.ImageCaptureService.Util
{
    internal class DiagnosticsHelper
    {
        /// <summary>
        /// Zips the whole directory holding the default NLog file target's log file, or returns
        /// null when that directory does not exist.
        /// </summary>
        public byte[] LogsZipFileBytes()
        {
            DirectoryInfo zipDirectory = Directory.GetParent(NLogManagement.GetTargetFilename());

            if (!zipDirectory.Exists)
            {
                return null;
            }

            return CreateZip(zipDirectory);
        }

        /// <summary>
        /// Builds the archive entirely in memory with maximum Deflate compression; Save writes the
        /// full archive to the stream before ToArray copies the bytes out.
        /// </summary>
        private static byte[] CreateZip(DirectoryInfo dir)
        {
            using (var memoryStream = new MemoryStream())
            {
                using (var zip = new Ionic.Zip.ZipFile())
                {
                    zip.CompressionLevel = CompressionLevel.BestCompression;
                    zip.CompressionMethod = Ionic.Zip.CompressionMethod.Deflate;
                    zip.AddDirectory(dir.FullName);
                    zip.Save(memoryStream);
                }

                return memoryStream.ToArray();
            }
        }

        public HashSet<string> GetLocalInstanceNamesAndIps()
        {
            // Case-insensitive, so the local host name and the same name returned by DNS in
            // another case count as one entry.
            var localMachineInfo = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
            localMachineInfo.Add(Dns.GetHostName());

            // The DNS lookup can throw when the name cannot be resolved; callers such as OnStart
            // catch it.
            var hostEntry = Dns.GetHostEntry(Dns.GetHostName());
            localMachineInfo.Add(hostEntry.HostName);
            foreach (var address in hostEntry.Aliases)
            {
                localMachineInfo.Add(address);
            }
            foreach (var address in hostEntry.AddressList)
            {
                // Keeps IPv4, IPv6 and NetBIOS family addresses and skips any other family.
                if (address.AddressFamily == AddressFamily.InterNetwork ||
                    address.AddressFamily == AddressFamily.InterNetworkV6 ||
                    address.AddressFamily == AddressFamily.NetBios)
                {
                    localMachineInfo.Add(address.ToString());
                }
            }

            return localMachineInfo;
        }

        public string GetHostnameOrNetbiosName()
        {
            // Microsoft Surface around 2017-02-21 stopped communicating outside the lab
            // due to DNS caching. Using netbios names fixes this issue (let SCCM take care
            // of cleaning up DNS records and mapping names to new IPs) and still allows
            // access when away from the lab.
            try
            {
                // Tries the NetBIOS machine name first, then the plain host name, then the
                // resolved host name, and finally a random placeholder, so it never returns null
                // or throws.
                return Environment.MachineName;
            }
            catch
            {
            }

            try
            {
                return Dns.GetHostName();
            }
            catch
            {
            }

            try
            {
                return Dns.GetHostEntry(Dns.GetHostName()).HostName;
            }
            catch
            {
            }

            // Reached only if all three lookups throw; the GUID makes the placeholder differ on
            // every call.
            return "UNKNOWN_" + Guid.NewGuid();
        }

        public HashSet<string> GetMacAddresses()
        {
            var builder = new HashSet<string>();

            // Stops at the first interface whose status is Up, so the set holds at most one entry,
            // and none if no interface is up.
            foreach (var netInterface in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (netInterface.OperationalStatus == OperationalStatus.Up)
                {
                    var address = netInterface.GetPhysicalAddress();
                    // PhysicalAddress.ToString gives the hex digits with no separators, for
                    // example 001122AABBCC.
                    var bytes = address.ToString().ToCharArray();


                    var macAddress = "";
                    for (var i = 0; i < bytes.Length; i++)
                    {
                        var c = bytes[i];

                        // Adds a colon before every even index except the first and the last
                        // character; tracing 001122AABBCC puts colons before indices 2, 4, 6, 8
                        // and 10, giving 00:11:22:AA:BB:CC.
                        if (i % 2 == 0 && i != 0 && i != bytes.Length - 1)
                        {
                            macAddress += ":";
                        }

                        macAddress += c;
                    }

                    // Each entry reads as the interface name followed by the formatted address in
                    // parentheses.
                    builder.Add(string.Format("{0} ({1})", netInterface.Name, macAddress));

                    break;
                }
            }

            return builder;
        }

        /// <summary>
        /// Falls back to 0.0.0 only when the INI file is missing; other exceptions from reading it
        /// propagate.
        /// </summary>
        public string GetVersionFromIni()
        {
            try
            {
                var iniFile = new IniFile("ProductSetup.ini");
                return iniFile.Read("Version", "ProductInfo");
            }
            catch (FileNotFoundException)
            {
                return "0.0.0";
            }
        }
    }
}
