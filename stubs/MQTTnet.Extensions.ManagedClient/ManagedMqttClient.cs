// Stand-in for the MQTTnet.Extensions.ManagedClient package (not served for MQTTnet 5): a client
// that connects in the background, reconnects after a failure or a drop, and keeps subscriptions
// and published messages queued until it is connected.
using System.Collections.Concurrent;

namespace MQTTnet.Extensions.ManagedClient;

public sealed class ManagedMqttClientOptions
{
    public MqttClientOptions ClientOptions { get; set; } = null!;
    public TimeSpan AutoReconnectDelay { get; set; } = TimeSpan.FromSeconds(5);
}

/// <summary>
/// The library's builder can also set the reconnect delay and other options; this one sets only the
/// client options, so AutoReconnectDelay stays at five seconds.
/// </summary>
public sealed class ManagedMqttClientOptionsBuilder
{
    private readonly ManagedMqttClientOptions _options = new();

    public ManagedMqttClientOptionsBuilder WithClientOptions(MqttClientOptions options)
    {
        _options.ClientOptions = options;
        return this;
    }

    public ManagedMqttClientOptions Build() => _options;
}

/// <summary>
/// Has no Id, unlike the library's message, which carries a Guid Id.
/// </summary>
public sealed class ManagedMqttApplicationMessage
{
    public MqttApplicationMessage ApplicationMessage { get; set; } = null!;
}

public sealed class ManagedMqttApplicationMessageBuilder
{
    private MqttApplicationMessage? _message;

    public ManagedMqttApplicationMessageBuilder WithApplicationMessage(MqttApplicationMessage message)
    {
        _message = message;
        return this;
    }

    public ManagedMqttApplicationMessage Build() => new() { ApplicationMessage = _message ?? throw new InvalidOperationException("No application message set") };
}

public sealed class ConnectingFailedEventArgs(Exception exception) : EventArgs
{
    public Exception Exception { get; } = exception;
}

/// <summary>
/// The library's interface also has StopAsync, IsStarted, IsConnected and a pending message count.
/// Here only these members exist, and Dispose is the only way to stop the client.
/// </summary>
public interface IManagedMqttClient : IDisposable
{
    event Func<MqttApplicationMessageReceivedEventArgs, Task>? ApplicationMessageReceivedAsync;
    event Func<MqttClientConnectedEventArgs, Task>? ConnectedAsync;
    event Func<ConnectingFailedEventArgs, Task>? ConnectingFailedAsync;

    Task StartAsync(ManagedMqttClientOptions options);
    Task SubscribeAsync(string topic);
    Task UnsubscribeAsync(string topic);
    Task EnqueueAsync(ManagedMqttApplicationMessage message);
}

public static class MqttClientFactoryExtensions
{
    public static IManagedMqttClient CreateManagedMqttClient(this MqttClientFactory factory) => new ManagedMqttClient(factory.CreateMqttClient());
}

public sealed class ManagedMqttClient : IManagedMqttClient
{
    private readonly IMqttClient _client;
    private readonly ConcurrentQueue<ManagedMqttApplicationMessage> _messages = new();
    // Topic → whether the broker has the subscription on the current connection.
    private readonly ConcurrentDictionary<string, bool> _subscriptions = new();
    private readonly SemaphoreSlim _wake = new(0);
    private readonly CancellationTokenSource _stop = new();
    private ManagedMqttClientOptions? _options;
    private Task? _worker;

    public ManagedMqttClient(IMqttClient client)
    {
        _client = client;
        _client.ConnectedAsync += e => ConnectedAsync?.Invoke(e) ?? Task.CompletedTask;
        _client.ApplicationMessageReceivedAsync += e => ApplicationMessageReceivedAsync?.Invoke(e) ?? Task.CompletedTask;
    }

    public event Func<MqttApplicationMessageReceivedEventArgs, Task>? ApplicationMessageReceivedAsync;
    public event Func<MqttClientConnectedEventArgs, Task>? ConnectedAsync;
    public event Func<ConnectingFailedEventArgs, Task>? ConnectingFailedAsync;

    public Task StartAsync(ManagedMqttClientOptions options)
    {
        if (_worker != null)
        {
            throw new InvalidOperationException("The managed client is already started");
        }
        _options = options;
        _worker = Task.Run(() => RunAsync(_stop.Token));
        return Task.CompletedTask;
    }

    public Task SubscribeAsync(string topic)
    {
        _subscriptions[topic] = false;
        _wake.Release();
        return Task.CompletedTask;
    }

    public async Task UnsubscribeAsync(string topic)
    {
        if (_subscriptions.TryRemove(topic, out var subscribed) && subscribed && _client.IsConnected)
        {
            await _client.UnsubscribeAsync(new MqttClientUnsubscribeOptionsBuilder().WithTopicFilter(topic).Build());
        }
    }

    public Task EnqueueAsync(ManagedMqttApplicationMessage message)
    {
        _messages.Enqueue(message);
        _wake.Release();
        return Task.CompletedTask;
    }

    private async Task RunAsync(CancellationToken token)
    {
        while (!token.IsCancellationRequested)
        {
            try
            {
                if (!_client.IsConnected)
                {
                    try
                    {
                        await _client.ConnectAsync(_options!.ClientOptions, token);
                    }
                    catch (Exception e) when (!token.IsCancellationRequested)
                    {
                        await (ConnectingFailedAsync?.Invoke(new ConnectingFailedEventArgs(e)) ?? Task.CompletedTask);
                        await Task.Delay(_options!.AutoReconnectDelay, token);
                        continue;
                    }
                    foreach (var topic in _subscriptions.Keys)
                    {
                        _subscriptions[topic] = false;
                    }
                }

                foreach (var topic in _subscriptions.Where(s => !s.Value).Select(s => s.Key).ToList())
                {
                    await _client.SubscribeAsync(new MqttClientSubscribeOptionsBuilder().WithTopicFilter(topic).Build(), token);
                    _subscriptions.TryUpdate(topic, true, false);
                }

                while (_messages.TryPeek(out var message))
                {
                    await _client.PublishAsync(message.ApplicationMessage, token);
                    _messages.TryDequeue(out _);
                }

                await _wake.WaitAsync(TimeSpan.FromSeconds(1), token);
            }
            catch (OperationCanceledException) when (token.IsCancellationRequested)
            {
                break;
            }
            catch (Exception)
            {
                // The connection dropped mid-way: the next round reconnects and sends what is left.
                await Task.Delay(TimeSpan.FromMilliseconds(200), CancellationToken.None);
            }
        }
    }

    public void Dispose()
    {
        _stop.Cancel();
        try
        {
            _worker?.Wait(TimeSpan.FromSeconds(5));
            if (_client.IsConnected)
            {
                _client.DisconnectAsync().Wait(TimeSpan.FromSeconds(5));
            }
        }
        catch (AggregateException)
        {
            // Already gone.
        }
        _client.Dispose();
    }
}
