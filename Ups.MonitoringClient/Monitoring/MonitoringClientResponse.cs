/*
 * Holds the result of one monitoring-server call: the decoded data on success, or a
 * PowerAssistError with Succeeded false when the call or its decoding fails.
 */
using Lorlara.PowerAssist.Contracts.Data.Error;

namespace Ups.MonitoringClient.Monitoring;

public class MonitoringClientResponse<T>
{
    public MonitoringClientResponse(
        T data,
        PowerAssistError error,
        bool succeeded)
    {
        Data = data;
        Error = error;
        Succeeded = succeeded;
    }

    public T Data { get; init; }

    public bool Succeeded { get; init; }

    public PowerAssistError Error { get; init; }
}
