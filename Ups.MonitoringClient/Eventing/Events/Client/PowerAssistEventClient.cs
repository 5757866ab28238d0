/*
 * Connects to an MQTT broker as a managed client and converts PowerAssist event objects to and
 * from JSON messages on topics of the form "powerassist/{name}". The constructor blocks on
 * Connect, which sets up the client and wires its handlers. Outgoing events are stamped with the
 * ClientId, serialized and queued by Publish. Incoming messages are resolved to an event class
 * through GetEventType, deserialized and raised on the matching typed .NET event. The static
 * MessageLogger is shared by every instance and receives connection results and receive errors.
 */
using System.Diagnostics;
using System.Reflection;
using System.Text;
using System.Text.Json;
using MQTTnet;
using MQTTnet.Extensions.ManagedClient;
using MQTTnet.Formatter;
using MQTTnet.Packets;
using MQTTnet.Protocol;
using Ups.MonitoringClient.Eventing.Events.Events;

namespace Ups.MonitoringClient.Eventing.Events.Client;

public class PowerAssistEventClient : IDisposable
{
    /// <summary>
    /// Static, so one logger receives output from every client instance; when it is null, messages
    /// are silently dropped.
    /// </summary>
    public static Action<string>? MessageLogger;

    private readonly string _eventServiceIp;
    private readonly int _eventServicePort;
    private readonly bool _isDongle;
    /// <summary>
    /// Assigned in Connect rather than in the constructor, so both fields are set only once the
    /// constructor's call to Connect has run.
    /// </summary>
    private MqttClientFactory _mqttFactory;
    private IManagedMqttClient _mqttClient;

    public event EventHandler<CancelShutdownNotify>? CancelShutdownNotifyReceived;
    public event EventHandler<MessageNotification>? MessageNotificationReceived;
    public event EventHandler<UpsConnectionStatusNotify>? UpsConnectionStatusNotifyReceived;
    public event EventHandler<UpsDataLogUpdate>? UpsDataLogUpdateReceived;
    public event EventHandler<UpsEventLogUpdate>? UpsEventLogUpdateReceived;
    public event EventHandler<UpsInformationNotify>? UpsInformationNotifyReceived;
    public event EventHandler<ConfigurationChangedNotify>? ConfigurationChangedNotifyReceived;

    public const string MessageClassTypeName = "class";

    /// <summary>
    /// The name is built from the machine, entry assembly, process id and a fresh Guid, so two
    /// clients in the same process still get different ids; if there is no entry assembly, that
    /// segment is empty.
    /// </summary>
    public string ClientId { get; }

    public PowerAssistEventClient(string eventServiceIp, int eventServicePort = 8211, bool isDongle = false)
    {
        _eventServiceIp = eventServiceIp;
        _eventServicePort = eventServicePort;
        _isDongle = isDongle;

        var currentProcess = Process.GetCurrentProcess();
        ClientId =
            $"{Environment.MachineName}-{Assembly.GetEntryAssembly()?.GetName().Name}-{currentProcess.Id}-{Guid.NewGuid()}";

        // Blocks the constructor until StartAsync returns; failed connection attempts are then
        // only reported through the ConnectingFailedAsync handler, which logs them.
        Connect().Wait();
    }

    private async Task Connect()
    {
        _mqttFactory = new MqttClientFactory();
        _mqttClient = _mqttFactory.CreateManagedMqttClient();

        MqttClientOptions mqttClientOptions;
        // In dongle mode the broker port is fixed at 1883 and no protocol version is set, so the
        // eventServicePort argument is not used.
        if (_isDongle)
        {
            mqttClientOptions = new MqttClientOptionsBuilder()
                .WithTcpServer(_eventServiceIp, 1883)
                .WithClientId(ClientId)
                .WithWillQualityOfServiceLevel(MqttQualityOfServiceLevel.ExactlyOnce)
                .Build();
        }
        else
        {
            mqttClientOptions = new MqttClientOptionsBuilder()
                .WithTcpServer(_eventServiceIp, _eventServicePort)
                .WithProtocolVersion(MqttProtocolVersion.V500)
                .WithClientId(ClientId)
                .WithWillQualityOfServiceLevel(MqttQualityOfServiceLevel.ExactlyOnce)
                .Build();
        }

        var managedMqttClientOptions = new ManagedMqttClientOptionsBuilder()
            .WithClientOptions(mqttClientOptions)
            .Build();

        // Handlers are attached before StartAsync so that connection results and early messages
        // reach them.
        _mqttClient.ApplicationMessageReceivedAsync += ApplicationMessageReceivedAsync;
        _mqttClient.ConnectingFailedAsync += _mqttClient_ConnectingFailedAsync;
        _mqttClient.ConnectedAsync += _mqttClient_ConnectedAsync;

        await _mqttClient.StartAsync(managedMqttClientOptions);
    }

    private Task _mqttClient_ConnectedAsync(MqttClientConnectedEventArgs arg)
    {
        MessageLogger?.Invoke($"Connected to MQTT Server ({_eventServiceIp}:{_eventServicePort}): {arg.ConnectResult.ResultCode}");
        return Task.CompletedTask;
    }

    private Task _mqttClient_ConnectingFailedAsync(ConnectingFailedEventArgs arg)
    {
        MessageLogger?.Invoke($"Unable to connect to MQTT Server ({_eventServiceIp}:{_eventServicePort}): {arg.Exception}");
        return Task.CompletedTask;
    }

    public static string GetTopicName(string eventName)
    {
        // For example, "UpsDataLogUpdate" becomes "powerassist/UpsDataLogUpdate".
        return $"powerassist/{eventName}";
    }

    /// <summary>
    /// Subscribes to one topic per supported event class, one after another; each topic is named
    /// after the class name, not after an instance's EventName.
    /// </summary>
    public async Task SubscribeToAllEvents()
    {
        await Subscribe(typeof(CancelShutdownNotify));
        await Subscribe(typeof(MessageNotification));
        await Subscribe(typeof(UpsConnectionStatusNotify));
        await Subscribe(typeof(UpsDataLogUpdate));
        await Subscribe(typeof(UpsEventLogUpdate));
        await Subscribe(typeof(UpsInformationNotify));
        await Subscribe(typeof(ConfigurationChangedNotify));
    }

    public async Task UnSubscribeToAllEvents()
    {
        await Unsubscribe(typeof(CancelShutdownNotify));
        await Unsubscribe(typeof(MessageNotification));
        await Unsubscribe(typeof(UpsConnectionStatusNotify));
        await Unsubscribe(typeof(UpsDataLogUpdate));
        await Unsubscribe(typeof(UpsEventLogUpdate));
        await Unsubscribe(typeof(UpsInformationNotify));
        await Unsubscribe(typeof(ConfigurationChangedNotify));
    }

    public async Task Subscribe(Type eventType)
    {
        // The topic comes from the type's simple name, so the class name must match the EventName
        // that publishers use for the same event.
        var topicName = GetTopicName(eventType.Name);

        await _mqttClient.SubscribeAsync(topicName);
    }

    public async Task Unsubscribe(Type eventType)
    {
        var topicName = GetTopicName(eventType.Name);
        await _mqttClient.UnsubscribeAsync(topicName);
    }

    public async Task Publish<T>(T message) where T : PowerAssistBaseEvent
    {
        // The event object is modified: its ThrowerClientId is set to this client's id before
        // serialization.
        var applicationMessage = BuildApplicationMessage(message, ClientId);

        var managedMqttApplicationMessage =
            new ManagedMqttApplicationMessageBuilder()
                .WithApplicationMessage(applicationMessage)
                .Build();
        // Enqueued rather than sent directly, so the managed client can deliver the message once a
        // connection is available.
        await _mqttClient.EnqueueAsync(managedMqttApplicationMessage);
    }

    public static MqttApplicationMessage BuildApplicationMessage<T>(T message, string clientId)
        where T : PowerAssistBaseEvent
    {
        var jsonPayload = SerializeMessageAsJson(message, clientId);
        // The topic uses the message's EventName, while the class user property uses the
        // compile-time type T; a receiver resolves the class from that property first.
        var topicName = GetTopicName(message.EventName);

        var applicationMessage = new MqttApplicationMessageBuilder()
            .WithTopic(topicName)
            .WithPayload(Encoding.UTF8.GetBytes(jsonPayload))
            .WithUserProperty(MessageClassTypeName, typeof(T).AssemblyQualifiedName)
            .Build();
        return applicationMessage;
    }

    public static string SerializeMessageAsJson<T>(T powerAssistBaseEventMessage, string clientId) where T : PowerAssistBaseEvent
    {
        // Setting the id before Serialize makes it part of the JSON payload.
        powerAssistBaseEventMessage.ThrowerClientId = clientId;
        return JsonSerializer.Serialize(powerAssistBaseEventMessage);
    }

    private Task ApplicationMessageReceivedAsync(MqttApplicationMessageReceivedEventArgs e)
    {
        string? payload = null;

        try
        {
            if (e.ApplicationMessage == null)
                return Task.CompletedTask;

            payload = Encoding.UTF8.GetString(e.ApplicationMessage.Payload);
            // An empty or whitespace payload becomes an empty JSON object, so the event is still
            // raised, with default property values.
            if (string.IsNullOrWhiteSpace(payload))
                    payload = "{ }";

            var eventType = GetEventType(e.ApplicationMessage);

            if (eventType == null)
                return Task.CompletedTask;

            // dynamic lets each Invoke below bind at run time to the handler's concrete argument
            // type.
            dynamic eventObject = JsonSerializer.Deserialize(payload, eventType);

            switch (eventType.Name)
            {
                case nameof(CancelShutdownNotify):
                    CancelShutdownNotifyReceived?.Invoke(this, eventObject);
                    break;
                case nameof(MessageNotification):
                    MessageNotificationReceived?.Invoke(this, eventObject);
                    break;
                case nameof(UpsConnectionStatusNotify):
                    UpsConnectionStatusNotifyReceived?.Invoke(this, eventObject);
                    break;
                case nameof(UpsDataLogUpdate):
                    UpsDataLogUpdateReceived?.Invoke(this, eventObject);
                    break;
                case nameof(UpsEventLogUpdate):
                    UpsEventLogUpdateReceived?.Invoke(this, eventObject);
                    break;
                case nameof(UpsInformationNotify):
                    UpsInformationNotifyReceived?.Invoke(this, eventObject);
                    break;
                case nameof(ConfigurationChangedNotify):
                    ConfigurationChangedNotifyReceived?.Invoke(this, eventObject);
                    break;
                default:
                    // Thrown inside the try, so an unhandled type only ends up in MessageLogger;
                    // exceptions from subscribers' handlers are logged the same way.
                    throw new NotSupportedException($"Received an event of type {eventType.Name} which is not supported");
            }
        }
        catch (Exception ex)
        {
            // The raw payload is logged with the exception; it is null if the failure happened
            // before decoding.
            MessageLogger?.Invoke($"Error receiving event:\r\n{payload}\r\n{ex}");
        }

        return Task.CompletedTask;
    }

    private static Type? GetEventType(MqttApplicationMessage message)
    {
        if (message == null)
            return null;

        // When user properties are present, a missing or blank class property returns null and the
        // message is dropped; the topic is consulted only when there are no user properties at
        // all.
        if (message.UserProperties?.Any() ?? false)
        {
            var typeName = message.UserProperties
                .FirstOrDefault(p => p.Name == MessageClassTypeName)
                ?.Value;
            if (string.IsNullOrWhiteSpace(typeName))
                return null;

            try
            {
                // The first attempt uses the full name exactly as published, including any version
                // information.
                var type = GetSupportedEventType(typeName);
                if (type != null)
                    return type;
            }
            catch (System.IO.FileLoadException)
            {
                // Some versions of the event may not be supported in the PowerAssist version used
            }

            // Messages produced by the older version of the .NET PowerAssist API include full assembly information
            // This is not compatible with subsequent versions of the API, so remove the version information
            // so that Type.GetType() can successfully look up the type as best as it can
            var shortTypeName = typeName;
            if (typeName.Contains(", Version=", StringComparison.InvariantCultureIgnoreCase))
            {
                shortTypeName = typeName.Substring(0, typeName.IndexOf(", Version=", StringComparison.InvariantCultureIgnoreCase));
            }

            var composedType = GetSupportedEventType(shortTypeName);
            if (composedType != null)
                return composedType;

            // Reached when neither form resolves to an event class; the exception is caught and
            // logged by ApplicationMessageReceivedAsync.
            throw new Exception($"Unable to parse event type: {typeName}");
        }
        else
        {
            return GetEventTypeFromSubjectName(message);
        }
    }

    private static Type? GetEventTypeFromSubjectName(MqttApplicationMessage message)
    {
        if (string.IsNullOrWhiteSpace(message.Topic))
            return null;

        // For example, "powerassist/UpsInformationNotify" yields "UpsInformationNotify"; a topic
        // ending in "/" gives an empty segment and null.
        var typeNameString = message.Topic.Split("/").LastOrDefault();
        if (string.IsNullOrWhiteSpace(typeNameString))
            return null;

        try
        {
            // The segment is prefixed with the events namespace, so topics whose last segment does
            // not name an event class resolve to null.
            var type = GetSupportedEventType($"Ups.MonitoringClient.Eventing.Events.Events.{typeNameString}");
            if (type != null)
                return type;
        }
        catch (FileLoadException)
        {
            // Some versions of the event may not be supported in the PowerAssist version used
        }

        return null;
    }

    /// <summary>
    /// A type named by a message resolves only to an event class of this library; no other assembly
    /// is loaded and no other type is created from it.
    /// </summary>
    private static Type? GetSupportedEventType(string typeName)
    {
        var eventAssembly = typeof(PowerAssistBaseEvent).Assembly;
        // The resolver maps only an assembly whose name matches the event library to that already
        // loaded assembly; for any other name it returns null.
        var type = Type.GetType(typeName,
            assemblyName => assemblyName.Name == eventAssembly.GetName().Name ? eventAssembly : null, null);
        // Types that resolve but do not derive from PowerAssistBaseEvent are rejected here, and
        // the base class itself is rejected because IsSubclassOf excludes it.
        return type != null && type.IsSubclassOf(typeof(PowerAssistBaseEvent)) ? type : null;
    }

    public void Dispose()
    {
        // Blocks until all seven unsubscribe calls have completed before the client is disposed.
        UnSubscribeToAllEvents().Wait();
        _mqttClient?.Dispose();
    }
}
