using Ups.MonitoringClient.Eventing.Events;
using Ups.MonitoringClient.Eventing.Events.Client;
using Ups.MonitoringClient.Eventing.Events.Events;

namespace PowerAssistExample;

/// <summary>
/// An app's part: connect to the event broker, subscribe to every event, publish a notification
/// every few seconds and print what arrives, so two runs at once see each other's.
/// </summary>
internal static class EventsExample
{
    public static async Task Run(string host, int port, int seconds, Action<string, object?> print)
    {
        PowerAssistEventClient.MessageLogger = Console.WriteLine;
        using var client = new PowerAssistEventClient(host, port);
        client.MessageNotificationReceived += (_, e) => print($"MessageNotification from {e.ThrowerClientId}", e);
        client.UpsConnectionStatusNotifyReceived += (_, e) => print($"UpsConnectionStatusNotify from {e.ThrowerClientId}", e);
        client.CancelShutdownNotifyReceived += (_, e) => print($"CancelShutdownNotify from {e.ThrowerClientId}", e);
        await client.SubscribeToAllEvents();

        for (var left = seconds; left > 0; left -= 3)
        {
            await client.Publish(new MessageNotification
            {
                MessageNotificationType = MessageNotificationType.OnBatteryPower,
                Level = MessageNotification.NotificationLevel.Warning,
                Title = "On battery",
                Message = $"Sent by {client.ClientId}"
            });
            Console.WriteLine($"Published a MessageNotification as {client.ClientId}");
            await Task.Delay(TimeSpan.FromSeconds(Math.Min(3, left)));
        }
    }
}
