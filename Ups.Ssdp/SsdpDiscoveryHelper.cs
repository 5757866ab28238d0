/*
 * Finds devices that answer an SSDP search by running one search per local non-loopback IPv4
 * address in parallel and merging the host names taken from their description URLs.
 * SearchForDevices collects the addresses, starts SearchForDevicesByIpAddress for each, waits for
 * all of them, then flattens their lists. Progress and handled failures go to the optional
 * MessageLogger callback, which is skipped when null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using Rssdp;

namespace Ups.Ssdp
{
    /// <summary>
    /// Convenience functions for performing device discovery.
    /// </summary>
    public static class SsdpDiscoveryHelper
    {
        /// <summary>
        /// The static logger.
        /// </summary>
        public static Action<string>? MessageLogger;

        /// <summary>
        /// What we search for.
        /// This MUST be in the format "domain:device:type:ver"/
        /// </summary>
        private const string SearchTarget = "urn:velvevio-org:powerassistdongle:1.0";

        public static async Task<List<string>> SearchForDevices()
        {
            // Only IPv4 unicast addresses are kept; with none, no searches start and the result is
            // empty.
            var hostIpAddresses = NetworkInterface
                .GetAllNetworkInterfaces()
                .Select(nic => nic.GetIPProperties())
                .SelectMany(ip => ip.UnicastAddresses)
                .Where(ip => ip.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork &&
                             !System.Net.IPAddress.IsLoopback(ip.Address))
                .Select(ip => ip.Address.ToString())
                .ToList();

            var tasks = hostIpAddresses
                .Select(SearchForDevicesByIpAddress)
                .ToList();

            await Task.WhenAll(tasks);
            // Results of tasks that completed successfully are merged; the same host found through
            // two addresses appears twice.
            return tasks
                .Where(t => t.IsCompletedSuccessfully)
                .SelectMany(t => t.Result)
                .ToList();
        }

        private static async Task<List<string>> SearchForDevicesByIpAddress(string ipAddress)
        {
            try
            {
                MessageLogger?.Invoke($"Performing SSDP scan on NIC {ipAddress}");

                using var deviceLocator = new SsdpDeviceLocator(ipAddress);
                // The search is bound to this local address and waits up to three seconds for
                // replies.
                var foundDevices = await deviceLocator.SearchAsync(SearchTarget, TimeSpan.FromSeconds(3));

                var results = foundDevices.ToList();
                MessageLogger?.Invoke($"\tSSDP scan on NIC {ipAddress} produced {results.Count():N0} devices");

                return results
                    .Select(d => d?.DescriptionLocation?.DnsSafeHost)
                    .Where(ip => !string.IsNullOrEmpty(ip))
                    .ToList()!;
            }
            catch (System.Exception ex) when (ex.Message.Contains("500:Connection", StringComparison.InvariantCultureIgnoreCase))
            {
                // Errors whose message contains "500:Connection" in any case yield an empty list,
                // so other addresses still contribute; any other exception type propagates.
                MessageLogger?.Invoke($"Exception (500:Connection) while performing SSDP scan on NIC {ipAddress}\r\n{ex}");
                return new List<string>();
            }
            catch (System.Net.Sockets.SocketException ex)
            {
                MessageLogger?.Invoke($"Exception (SocketException) while performing SSDP scan on NIC {ipAddress}\r\n{ex}");
                return new List<string>();
            }
        }
    }
}
