/*
 * Sends HTTPS REST calls to one device address and wraps each result in MonitoringClientResponse.
 * Most public methods map to a resource path and go through CallWirelessServiceAsync, which builds
 * a GET or POST, lets one exchange run at a time per instance, retries failures and turns
 * exceptions into error responses. The RestClient is built on first use and reused until Dispose.
 * Firmware upload instead uses its own short-lived HttpClient, but waits on the same semaphore.
 * Device-information reads run one at a time, and a 503 there triggers setting the device clock, a
 * ten-second wait and a single further call.
 */
extern alias Lorlara;
using RestSharp;
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using Lorlara::Lorlara.PowerAssist.Contracts.Data;
using Lorlara::Lorlara.PowerAssist.Contracts.Data.Error;
using Lorlara::Lorlara.PowerAssist.Contracts.Data.Responses;
using Lorlara::Lorlara.PowerAssist.Contracts.Data.Ups;
using Lorlara::Lorlara.PowerAssist.Contracts.Data.Logs;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;

#pragma warning disable SYSLIB0040

namespace Ups.MonitoringClient.Monitoring;

public class WirelessServerClient : IDisposable
{
    /// <summary>
    /// Static, so it is shared by every instance; every call site uses ?.Invoke, so leaving it null
    /// turns logging off.
    /// </summary>
    public static Action<string> MessageLogger; 
    /// <summary>
    /// Used as the response shape for GetDateTime and as the type parameter for SetDateTime.
    /// </summary>
    public record DateTimeRequestResponse(string DateTime);

    /// <summary>
    /// Keeps UpsDeviceInformationAsync to one caller at a time, so the 503 recovery sequence (set
    /// time, wait, call again) never runs twice at once.
    /// </summary>
    private SemaphoreSlim _semaphoreUpsDeviceInformation = new SemaphoreSlim(1);
    /// <summary>
    /// Every HTTP exchange of this instance waits on this, including firmware upload, which matches
    /// MaxConnectionsPerServer = 1 on the handlers.
    /// </summary>
    private SemaphoreSlim _connectionSemaphoreSlim = new SemaphoreSlim(1);

    private readonly int _overrideTimeoutSeconds;
    /// <summary>
    /// retryCount is the total number of attempts for non-503 failures: with the default 2, a
    /// failure drops it to 1 and one more try is made, then a second failure drops it to 0 and ends
    /// the loop. A value of 0 or 1 means a single attempt.
    /// </summary>
    internal WirelessServerClient(string monitoringServerIp, int retryCount = 2, int overrideTimeoutSeconds = 30)
    {
        _overrideTimeoutSeconds = overrideTimeoutSeconds;
        _retryCount = retryCount;
        if (string.IsNullOrEmpty(monitoringServerIp))
        {
            throw new Exception("Wireless Server EPA has not been specified");
        }
        _baseAddress = new Uri($"https://{monitoringServerIp}");
    }

    public async Task<MonitoringClientResponse<UpsDeviceInformation>> UpsDeviceInformationAsync()
    {
        await _semaphoreUpsDeviceInformation.WaitAsync();
        try
        {
            var response = await CallWirelessServiceAsync<UpsDeviceInformation>(Resource_UpsDeviceInformation);
            // CallWirelessServiceAsync hands back a 503 at once without retrying, so the recovery
            // happens here instead.
            if (response.Error?.ErrorCode == (int)HttpStatusCode.ServiceUnavailable)
            {
                MessageLogger?.Invoke($"REST call to get UPS Data received a 503 Service Unavailable.  Setting the time to resolve this issue");
                // The result of setting the time is ignored, and the second call is made whether
                // or not it succeeded. Whatever that second call returns is passed back.
                await SetDateTime();
                MessageLogger?.Invoke($"Time Set");
                await Task.Delay(10000);
                MessageLogger?.Invoke($"Calling to get REST data again");
                response = await CallWirelessServiceAsync<UpsDeviceInformation>(Resource_UpsDeviceInformation);
                MessageLogger?.Invoke($"Calling to get REST data again complete");
            }
            return response;
        }
        finally
        {
            _semaphoreUpsDeviceInformation.Release();
        }
    }

    public async Task<MonitoringClientResponse<Lorlara::Lorlara.PowerAssist.Contracts.Data.Wifi.v1.Response.ScanWifiResponse>> ScanWifiAsync()
    {
        return await CallWirelessServiceAsync<Lorlara::Lorlara.PowerAssist.Contracts.Data.Wifi.v1.Response.ScanWifiResponse>(Resource_Wifi_Scan);
    }

    public async Task<MonitoringClientResponse<Lorlara::Lorlara.PowerAssist.Contracts.Data.Wifi.v1.Request.NetworkConfigRequest>> NetworkConfig(
        Lorlara::Lorlara.PowerAssist.Contracts.Data.Wifi.v1.Request.NetworkConfigRequest request)
    {
        return await CallWirelessServiceAsync<Lorlara::Lorlara.PowerAssist.Contracts.Data.Wifi.v1.Request.NetworkConfigRequest>(Resource_Wifi_NetworkConfig, body:request);
    }

    public async Task<MonitoringClientResponse<Lorlara::Lorlara.PowerAssist.Contracts.Data.Wifi.v1.Request.WifiModeRequest>> WifiMode(
        Lorlara::Lorlara.PowerAssist.Contracts.Data.Wifi.v1.Request.WifiModeRequest request)
    {
        return await CallWirelessServiceAsync<Lorlara::Lorlara.PowerAssist.Contracts.Data.Wifi.v1.Request.WifiModeRequest>(Resource_WifiMode, body:request);
    }

    public async Task<MonitoringClientResponse<Lorlara::Lorlara.PowerAssist.Contracts.Data.Wifi.v1.Request.SetUpsNameRequest>> SetUpsName(
        Lorlara::Lorlara.PowerAssist.Contracts.Data.Wifi.v1.Request.SetUpsNameRequest request)
    {
        // This check runs outside any try block, so a blank name faults the returned task with
        // ArgumentException instead of producing an error response.
        if (string.IsNullOrWhiteSpace(request.Name))
        {
            throw new ArgumentException("Name must not be blank");
        }
        return await CallWirelessServiceAsync<Lorlara::Lorlara.PowerAssist.Contracts.Data.Wifi.v1.Request.SetUpsNameRequest>(Resource_UpsName, body:request);
    }

    /// <summary>
    /// The response is read into the same shape that SetUpsName sends.
    /// </summary>
    public async Task<MonitoringClientResponse<Lorlara::Lorlara.PowerAssist.Contracts.Data.Wifi.v1.Request.SetUpsNameRequest>> GetUpsName()
    {
        return await CallWirelessServiceAsync<Lorlara::Lorlara.PowerAssist.Contracts.Data.Wifi.v1.Request.SetUpsNameRequest>(Resource_UpsName);
    }
    
    public async Task<MonitoringClientResponse<DateTimeRequestResponse>> SetDateTime()
    {
        // Sent as stringBody, so CallWirelessServiceAsync makes a POST. The milliseconds are the
        // literal text 000, and K writes the UTC offset of the current time.
        return await CallWirelessServiceAsync<DateTimeRequestResponse>(Resource_DateTime, stringBody: $"{{\"DateTime\": \"{DateTimeOffset.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.000%K")}\"}}");
    }

    public async Task<MonitoringClientResponse<string>> EventLogCsvAsync()
    {
        // When T is string, CallWirelessServiceAsync returns the raw response text and does not
        // deserialize it.
        return await CallWirelessServiceAsync<string>(Resource_CsvEventLog);
    }

    public async Task<MonitoringClientResponse<DateTimeRequestResponse>> GetDateTime()
    {
        return await CallWirelessServiceAsync<DateTimeRequestResponse>(Resource_DateTime);
    }

    public async Task<MonitoringClientResponse<FirmwareVersionResponse>> GetFirmwareVersion()
    {
        return await CallWirelessServiceAsync<FirmwareVersionResponse>(Resource_FwRev);
    }

    public async Task<MonitoringClientResponse<bool>> UpdateFirmwareVersion(byte[] fileBytes)
    {
        // The device clock is set before the upload, and the upload goes ahead even if setting it
        // failed.
        await SetDateTime();
        return await CallWirelessServiceMultipartFileAsync(Resource_FirmwareUpdate, fileBytes);
    }

    public async Task<MonitoringClientResponse<List<UpsReadingType>>> ReadingTypesAsync()
    {
        return await CallWirelessServiceAsync<List<UpsReadingType>>(Resource_ReadingTypes);
    }

    public async Task<MonitoringClientResponse<List<DataLogItem>>> TrendAsync(
        long readingTypeId,
        DateTime? beginDate,
        DateTime? endDate)
    {
        var p = new ParametersCollection();
        p.AddParameter(new QueryParameter("readingTypeId", readingTypeId.ToString()));
        // In these custom formats the seven zeros are literal text, so the sub-second part is
        // always written as 0000000 and the time is cut to whole seconds.
        p.AddParameter(new QueryParameter("beginDate", beginDate?.ToString("yyyy-MM-ddTHH:mm:ss.0000000", CultureInfo.InvariantCulture)));
        p.AddParameter(new QueryParameter("endDate", endDate?.ToString("yyyy-MM-ddTHH:mm:ss.0000000", CultureInfo.InvariantCulture)));
        return await CallWirelessServiceAsync<List<DataLogItem>>(Resource_LogTrend, p);
    }

    public async Task<MonitoringClientResponse<List<EventLogItem>>> EventLogAsync(DateTime beginDateUtc)
    {
        var p = new ParametersCollection();
        // The query starts at midnight of beginDateUtc's date and ends now (UTC). For a begin of
        // 14:30, the server is asked from 00:00, and the filter below then drops records stamped
        // 00:00 to 14:29.
        p.AddParameter(new QueryParameter("beginDate", beginDateUtc.Date.ToString("yyyy-MM-ddTHH:mm:ss.0000000", CultureInfo.InvariantCulture)));
        p.AddParameter(new QueryParameter("endDate", DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.0000000", CultureInfo.InvariantCulture)));

        var retval = new List<EventLogItem>();
        var result = await CallWirelessServiceAsync<List<EventLogItem>>(Resource_LogEvent, p);
        // On success with null data an empty list is returned. On failure the empty list comes
        // back together with the call's error.
        if (result.Succeeded)
        {
            if (result.Data != null)
            {
                retval.AddRange(result.Data.Where(rec => rec.TimeStamp >= beginDateUtc));
            }
            return new MonitoringClientResponse<List<EventLogItem>>(retval, null, true);
        }
        return new MonitoringClientResponse<List<EventLogItem>>(retval, result.Error, result.Succeeded);
    }

    /// <summary>
    /// Built on first use and cached in _restClient. After Dispose clears the cache, the next call
    /// builds a fresh client.
    /// </summary>
    private RestClient RestClient
    {
        get
        {
            if (_restClient != null)
            {
                return _restClient;
            }
                    
            var options = new SslClientAuthenticationOptions {
                RemoteCertificateValidationCallback = delegate { return true; },
            };
            // One connection per server; pooled connections are replaced after 10 minutes and
            // closed after 5 idle minutes.
            var httpHandler = new SocketsHttpHandler
            {
                PooledConnectionLifetime = TimeSpan.FromMinutes(10),
                PooledConnectionIdleTimeout = TimeSpan.FromMinutes(5),
                MaxConnectionsPerServer = 1,
                SslOptions = options
            };

            var httpClient = new HttpClient(httpHandler)
            {
                BaseAddress = _baseAddress
            };
            // Applies the constructor's overrideTimeoutSeconds to every call made through this
            // client.
            httpClient.Timeout = TimeSpan.FromSeconds(_overrideTimeoutSeconds);
            httpClient.DefaultRequestHeaders.ConnectionClose = false;
            // Passing true makes the RestClient dispose this HttpClient when it is itself
            // disposed.
            _restClient = new RestClient(httpClient, true);
            return _restClient;
        }
    }

    private RestClient? _restClient;

    /// <summary>
    /// A non-null body takes precedence over stringBody, and either one makes a POST. Only when
    /// neither is given is a GET sent, and only then are parameters attached.
    /// </summary>
    private async Task<MonitoringClientResponse<T>> CallWirelessServiceAsync<T>(
        string resource,
        ParametersCollection? parameters = null,
        object? body = null,
        string? stringBody = null)
    {
        try
        {
            RestRequest restRequest;
            if (body != null)
            {
                restRequest = new RestRequest(resource, Method.Post);
                restRequest.AddJsonBody(body);
            }
            else if (!string.IsNullOrEmpty(stringBody))
            {
                restRequest = new RestRequest(resource, Method.Post);
                restRequest.AddStringBody(stringBody, DataFormat.Json);
            }
            else
            {
                restRequest = new RestRequest(resource, Method.Get);
                if (parameters != null)
                {
                    restRequest.AddOrUpdateParameters(parameters);
                }
            }

            var retryCount = _retryCount;
            // Tags the log line of every attempt of this one call so the lines can be matched up.
            var guid = Guid.NewGuid();
            while (true)
            {
                RestResponse<T>? response;
                // The semaphore covers only the exchange and its log line and is released before
                // any retry delay, so other calls can run between attempts.
                await _connectionSemaphoreSlim.WaitAsync();
                try
                {
                    var startTime = DateTime.Now;
                    response = await RestClient.ExecuteAsync<T>(restRequest);
                    var elapsedMs = (DateTime.Now - startTime).TotalMilliseconds;
                    var errorDetails = !response.IsSuccessful ? $", Error={response.ErrorMessage ?? response.ErrorException?.ToString()}, Content={response.Content}" : string.Empty;
                    MessageLogger?.Invoke($"{guid}   REST call to {this._baseAddress}{restRequest.Resource} : IsSuccessful={response.IsSuccessful}, elapsed MS={elapsedMs:N0}, internalRetryCount={retryCount}{errorDetails}");
                }
                finally
                {
                    _connectionSemaphoreSlim.Release();
                }
                // For string, the raw Content is returned. Otherwise Data is used, but only when
                // the status code is a success code; if not, default is used.
                if (response.IsSuccessful)
                {
                    return new MonitoringClientResponse<T>(
                        typeof(T) == typeof(string) ? 
                            (T?)Convert.ChangeType(response.Content, typeof(T)) : 
                            response.IsSuccessStatusCode ? response.Data : default(T), 
                        null, 
                        response.IsSuccessful);
                }

                retryCount--;
                // A 503 is never retried here. Any other failure waits 500 ms and tries again
                // while attempts remain.
                if (response.StatusCode != HttpStatusCode.ServiceUnavailable && retryCount > 0)
                {
                    await Task.Delay(500);
                    continue;
                }
    
                // The HTTP status code becomes the error code, alongside RestSharp's error message
                // and the response body.
                var error = new PowerAssistError((int)response.StatusCode, response.ErrorMessage, response.Content);
                return new MonitoringClientResponse<T>(default, error, false);
            }
        }
        catch (Exception e)
        {
            // Any exception, including one from building the request, becomes a 500 error carrying
            // the exception text instead of being thrown to the caller.
            return new MonitoringClientResponse<T>(
                default, 
                new PowerAssistError( 500, e.ToString(), e.InnerException?.ToString()), 
                false);
        }
    }
    
    private async Task<MonitoringClientResponse<bool>> CallWirelessServiceMultipartFileAsync(
        string resource,
        byte[] fileBytes)
    {
        try
        {
            // An empty array throws here, and a null array throws inside Any(). Either way the
            // catch below turns it into a 500 response.
            if (!fileBytes.Any())
            {
                throw new ArgumentNullException(nameof(fileBytes));
            }

            // Taken before the per-upload client is created and released in the finally block only
            // after that client is disposed.
            await _connectionSemaphoreSlim.WaitAsync();
            HttpClient httpClient = null;
            try
            {
                var content = new ByteArrayContent(fileBytes);
                content.Headers.ContentType = System.Net.Http.Headers.MediaTypeHeaderValue.Parse("application/octet-stream");
                // A single part named "filename", sent with the file name "firmware.bin" as an
                // octet stream.
                var multipartFormDataContent = new MultipartFormDataContent
                {
                    { content, "filename", "firmware.bin" }
                };

                // This is a hack because .NET not validating the boundary is valid.
                // .NET is adding an extra string because it thinks the boundary is odd length.
                var boundary = multipartFormDataContent.Headers.ContentType?.Parameters.FirstOrDefault(p => p.Name == "boundary");
                if (boundary?.Value != null)
                {
                    boundary.Value = boundary.Value.Replace("\"", "");
                }

                SslClientAuthenticationOptions options = new SslClientAuthenticationOptions
                {  
                    RemoteCertificateValidationCallback = delegate { return true; },
                };
                // This client is separate from the cached RestClient and is disposed after each
                // upload, and its 10-minute timeout replaces _overrideTimeoutSeconds.
                var httpHandler = new SocketsHttpHandler
                {
                    PooledConnectionLifetime = TimeSpan.FromMinutes(10), // Recreate every 10 minutes
                    PooledConnectionIdleTimeout = TimeSpan.FromMinutes(5), // Idle timeout is 5 minutes
                    MaxConnectionsPerServer = 1, // Max number of concurrent connections
                    SslOptions = options
                };
                httpClient = new HttpClient(httpHandler)
                {
                    Timeout = TimeSpan.FromMinutes(10) // Long timeout since the file to update could be large
                };
                var startTime = DateTime.Now;
                var response = await httpClient.PostAsync($"{_baseAddress}{resource}", multipartFormDataContent);
                var elapsedMs = (DateTime.Now - startTime).TotalMilliseconds;
                var responseContent = await response.Content.ReadAsStringAsync();
                MessageLogger?.Invoke($"REST call to {this._baseAddress}{resource} : IsSuccessful={response.IsSuccessStatusCode} ({response.StatusCode}), elapsed MS={elapsedMs:N0}");
                // The bool data equals the success flag. The error, built only on failure, holds
                // the status code and the response body.
                return new MonitoringClientResponse<bool>(response.IsSuccessStatusCode, response.IsSuccessStatusCode ? null : new PowerAssistError((int)response.StatusCode, responseContent, $"Failed to call {resource}"), response.IsSuccessStatusCode);
            }
            finally
            {
                httpClient?.Dispose();
                _connectionSemaphoreSlim.Release();
            }
        }
        catch (Exception e)
        {
            return new MonitoringClientResponse<bool>(false, new PowerAssistError(500, e.ToString(), e.InnerException?.ToString()), false);
        }
    }

    private readonly Uri _baseAddress;
    private readonly int _retryCount;

    private const string Resource_DateTime = "api/datetime";
    private const string Resource_FwRev = "api/fwRev";
    private const string Resource_FirmwareUpdate = "api/update";
    private const string Resource_LogEvent = "api/PowerAssist/EventLog";
    private const string Resource_LogTrend = "api/PowerAssist/Trend";
    private const string Resource_Wifi_NetworkConfig = "api/netconfig";
    private const string Resource_Wifi_Scan = "api/scan";
    private const string Resource_ReadingTypes = "api/PowerAssist/ReadingTypes";
    private const string Resource_UpsDeviceInformation = "api/upsdata";
    private const string Resource_UpsName = "api/upsname";
    private const string Resource_WifiMode = "api/wmode";
    private const string Resource_CsvEventLog = "api/PowerAssist/EventLogCsv";

    /// <summary>
    /// Disposing the cached RestClient also disposes its HttpClient. Clearing the field makes the
    /// next call build a new one.
    /// </summary>
    public void Dispose()
    {
        _restClient?.Dispose();
        _restClient = null;
    }
}
