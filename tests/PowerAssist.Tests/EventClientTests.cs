/*
 * Runs PowerAssistEventClient against a real MQTT broker, started once for the class on a fixed
 * port. Each test subscribes a listener to its event and publishes repeatedly until the event
 * arrives or ten seconds pass, then checks the typed fields. One test publishes raw JSON with a
 * plain MQTT client. Another checks that an unreachable broker is logged instead of thrown.
 */
using System.Text;
using MQTTnet;
using MQTTnet.Server;
using Ups.MonitoringClient.Eventing.Events;
using Ups.MonitoringClient.Eventing.Events.Client;
using Ups.MonitoringClient.Eventing.Events.Events;

namespace PowerAssist.Tests;

public sealed class Broker : IDisposable
{
    public const int Port = 18211;

    /// <summary>
    /// The broker starts in the field initializer and blocks on Result, so it is ready before any
    /// test of the class runs; IClassFixture shares this one instance across them.
    /// </summary>
    private readonly MqttServer _server = MqttBroker.Broker.StartAsync(Port).Result;

    public void Dispose() => _server.Dispose();
}

public class EventClientTests : IClassFixture<Broker>
{
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

    private static async Task<T> Receive<T>(PowerAssistEventClient listener, Action<EventHandler<T>> subscribe, Func<Task> send)
    {
        // RunContinuationsAsynchronously keeps the awaiting test from running inline on the thread
        // that raises the event; TrySetResult ignores the repeats that resending can deliver.
        var received = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        subscribe((_, e) => received.TrySetResult(e));
        await listener.SubscribeToAllEvents();

        // The listener subscribes once it is connected, so the event is sent until it arrives.
        using var timeout = new CancellationTokenSource(Wait);
        while (!received.Task.IsCompleted)
        {
            timeout.Token.ThrowIfCancellationRequested();
            await send();
            // Each pass waits at most 500 ms before sending again, so within the ten-second Wait a
            // message is sent up to about twenty times before the token throws.
            await Task.WhenAny(received.Task, Task.Delay(500));
        }
        return received.Task.Result;
    }

    [Fact]
    public async Task APublishedNotificationArrivesTypedWithItsFields()
    {
        using var listener = new PowerAssistEventClient("127.0.0.1", Broker.Port);
        using var publisher = new PowerAssistEventClient("127.0.0.1", Broker.Port);

        var received = await Receive<MessageNotification>(listener, h => listener.MessageNotificationReceived += h, () => publisher.Publish(new MessageNotification
        {
            MessageNotificationType = MessageNotificationType.AcPowerRestored,
            Level = MessageNotification.NotificationLevel.Critical,
            Title = "Power",
            Message = "AC restored"
        }));

        Assert.Equal((MessageNotificationType.AcPowerRestored, MessageNotification.NotificationLevel.Critical, "Power", "AC restored"),
            (received.MessageNotificationType, received.Level, received.Title, received.Message));
        // The receiver sees the sender's ClientId in ThrowerClientId.
        Assert.Equal(publisher.ClientId, received.ThrowerClientId);
    }

    [Fact]
    public async Task AnEventWithAConstructorArgumentArrivesWithIt()
    {
        using var client = new PowerAssistEventClient("127.0.0.1", Broker.Port);

        var received = await Receive<UpsConnectionStatusNotify>(client, h => client.UpsConnectionStatusNotifyReceived += h,
            () => client.Publish(new UpsConnectionStatusNotify(MessageNotificationType.UnableToConnectToUps)));

        Assert.Equal(MessageNotificationType.UnableToConnectToUps, received.NotificationType);
    }

    [Fact]
    public async Task AMessageWithoutItsClassPropertyIsTypedFromItsTopic()
    {
        using var client = new PowerAssistEventClient("127.0.0.1", Broker.Port);
        using var raw = new MqttClientFactory().CreateMqttClient();
        await raw.ConnectAsync(new MqttClientOptionsBuilder().WithTcpServer("127.0.0.1", Broker.Port).Build());

        // The payload holds only ThrowerClientId and no class property, so the client has to take
        // the type from the topic that GetTopicName builds.
        var received = await Receive<CancelShutdownNotify>(client, h => client.CancelShutdownNotifyReceived += h,
            () => raw.PublishAsync(new MqttApplicationMessageBuilder()
                .WithTopic(PowerAssistEventClient.GetTopicName(nameof(CancelShutdownNotify)))
                .WithPayload(Encoding.UTF8.GetBytes("""{ "ThrowerClientId": "raw-client" }"""))
                .Build()));

        Assert.Equal("raw-client", received.ThrowerClientId);
    }

    [Fact]
    public async Task AClientAtAClosedPortLogsTheFailedConnectionWithoutThrowing()
    {
        var logged = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
        // MessageLogger is static, so the handler keeps only messages naming this test's closed
        // port and ignores logging from other clients.
        PowerAssistEventClient.MessageLogger = message =>
        {
            if (message.Contains("127.0.0.1:18299"))
            {
                logged.TrySetResult(message);
            }
        };

        using var client = new PowerAssistEventClient("127.0.0.1", 18299);
        await client.SubscribeToAllEvents();
        await client.Publish(new CancelShutdownNotify());

        // Subscribe and publish both have to return without throwing; the test then waits up to
        // ten seconds for the connection failure to be logged.
        Assert.StartsWith("Unable to connect to MQTT Server", await logged.Task.WaitAsync(Wait));
    }
}
