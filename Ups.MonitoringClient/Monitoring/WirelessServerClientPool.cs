/*
 * Keeps one WirelessServerClient per address string for the life of the process, built with the
 * default retry count and timeout.
 */
using System.Collections.Concurrent;

namespace Ups.MonitoringClient.Monitoring;

public static class WirelessServerClientPool
{
    private static ConcurrentDictionary<string, WirelessServerClient> clients = new();
    
    public static WirelessServerClient GetClient(string ipAddress)
    {
        if (clients.TryGetValue(ipAddress, out var client))
        {
            return client;
        }

        var newClient = new WirelessServerClient(ipAddress);
        // If two threads miss at once, GetOrAdd keeps only the first stored client, and both
        // callers receive that one.
        return clients.GetOrAdd(ipAddress, newClient);
    }
}
