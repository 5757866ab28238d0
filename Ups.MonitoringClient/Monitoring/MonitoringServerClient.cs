/*
 * Calls the PowerAssist HTTP API on a monitoring server over HTTPS and turns every outcome into a
 * MonitoringClientResponse instead of throwing. Each public method only picks a resource path
 * under api/PowerAssist and, where needed, query parameters or a request body. It then hands off
 * to CallMonitoringServiceAsync, which chooses GET or POST, runs the request and decodes either
 * the typed result or an error. The RestClient property builds one RestClient lazily on first use
 * from the base address and timeout fixed in the constructor, and all calls share it. Dispose
 * releases that client and clears the field, so a later call builds a fresh one.
 */
using Lorlara.PowerAssist.Contracts.Data;
using Lorlara.PowerAssist.Contracts.Data.Enums;
using Lorlara.PowerAssist.Contracts.Data.Error;
using Lorlara.PowerAssist.Contracts.Data.Logs;
using System.Globalization;
using System.Text.Json;
using Lorlara.PowerAssist.Contracts.Data.QrCode;
using Lorlara.PowerAssist.Contracts.Data.Requests;
using Lorlara.PowerAssist.Contracts.Data.Responses;
using Lorlara.PowerAssist.Contracts.Data.Ups;
using Lorlara.PowerAssist.Configuration.Data;
using RestSharp;

namespace Ups.MonitoringClient.Monitoring;

public class MonitoringServerClient : IDisposable
{
    /// <summary>
    /// Timeout in seconds for each request, read only when the RestClient is first built.
    /// </summary>
    private readonly int _overrideTimeoutSeconds;
    private readonly Uri _baseAddress;

    /// <summary>
    /// Null until the RestClient property first runs, and reset to null by Dispose; a null value
    /// means no connection objects are held.
    /// </summary>
    private RestClient? _restClient;

    public MonitoringServerClient(
        string? monitoringServerIp,
        int monitoringServerPort = 8210,
        int overrideTimeoutSeconds = 5)
    {
        _overrideTimeoutSeconds = overrideTimeoutSeconds;

        // A null or empty host fails here with a plain Exception, so no instance exists without a
        // target address.
        if (string.IsNullOrEmpty(monitoringServerIp))
        {
            throw new Exception("Master Server EPA has not been specified");
        }

        _baseAddress = new Uri($"https://{monitoringServerIp}:{monitoringServerPort}");
    }

    /// <summary>
    /// Like every method here that takes no arguments, this sends a GET with no query and returns
    /// the response body decoded as T.
    /// </summary>
    public async Task<MonitoringClientResponse<List<UpsDeviceInformation>>> UpsDeviceInformationAsync()
        => await CallMonitoringServiceAsync<List<UpsDeviceInformation>>("api/PowerAssist");
    public async Task<MonitoringClientResponse<bool>> IsInMaintenanceModeAsync()
        => await CallMonitoringServiceAsync<bool>("api/PowerAssist/IsInMaintenanceMode");
    public async Task<MonitoringClientResponse<ShutdownConfigResponse>> ShutdownConfigAsync()
        => await CallMonitoringServiceAsync<ShutdownConfigResponse>("api/PowerAssist/ShutdownConfig");
    public async Task<MonitoringClientResponse<string>> ShutdownConfigYamlAsync()
        => await CallMonitoringServiceAsync<string>("api/PowerAssist/ShutdownConfigYaml");
    /// <summary>
    /// This uses the same resource as the parameterless ShutdownConfigAsync, but passing a body
    /// makes CallMonitoringServiceAsync send a POST with the item as JSON instead of a GET.
    /// </summary>
    public async Task<MonitoringClientResponse<bool>> ShutdownConfigAsync(ShutdownConfigItem shutdownConfigItem)
        => await CallMonitoringServiceAsync<bool>("api/PowerAssist/ShutdownConfig", body: shutdownConfigItem);
    public async Task<MonitoringClientResponse<bool>> MobileShutdownConfigAsync(UpdateMobileShutdownConfigRequest mobileShutdownConfigRequest)
        => await CallMonitoringServiceAsync<bool>("api/PowerAssist/MobileShutdownConfig", body: mobileShutdownConfigRequest);
    public async Task<MonitoringClientResponse<string>> ConnectionConfigYamlAsync()
        => await CallMonitoringServiceAsync<string>("api/PowerAssist/ServerConnectionConfigYaml");

    public async Task<MonitoringClientResponse<bool>> TestWirelessConnectionAsync(TestWirelessConnectionRequest request)
        => await CallMonitoringServiceAsync<bool>("api/PowerAssist/TestWirelessConnection", body: request);
    public async Task<MonitoringClientResponse<List<string>>> DiscoverWirelessUpsesAsync()
        => await CallMonitoringServiceAsync<List<string>>("api/PowerAssist/DiscoverWirelessUpses");

    public async Task<MonitoringClientResponse<List<UpsReadingType>>> ReadingTypesAsync()
        => await CallMonitoringServiceAsync<List<UpsReadingType>>("api/PowerAssist/ReadingTypes");

    public async Task<MonitoringClientResponse<List<DataLogItem>>> DataLogAsync(
        string upsUniqueIdentifier,
        DateTime? beginDate = null,
        DateTime? endDate = null)
    {
        // Dates are formatted with the invariant culture so the query text does not change with
        // the client machine's locale; a missing date is passed as a parameter with a null value.
        var parameters = new ParametersCollection();
        parameters.AddParameter(new QueryParameter("upsUniqueIdentifier", upsUniqueIdentifier, true));
        parameters.AddParameter(new QueryParameter("beginDate", beginDate?.ToString(CultureInfo.InvariantCulture), true));
        parameters.AddParameter(new QueryParameter("endDate", endDate?.ToString(CultureInfo.InvariantCulture), true));

        // No body is passed, so this is a GET and the parameters go into the query string; the
        // three other log methods below follow the same pattern.
        return await CallMonitoringServiceAsync<List<DataLogItem>>("api/PowerAssist/DataLog", parameters: parameters);
    }

    public async Task<MonitoringClientResponse<string>> DataLogCsvAsync(
        string upsUniqueIdentifier,
        DateTime? beginDate = null,
        DateTime? endDate = null)
    {
        var parameters = new ParametersCollection();
        parameters.AddParameter(new QueryParameter("upsUniqueIdentifier", upsUniqueIdentifier, true));
        parameters.AddParameter(new QueryParameter("beginDate", beginDate?.ToString(CultureInfo.InvariantCulture), true));
        parameters.AddParameter(new QueryParameter("endDate", endDate?.ToString(CultureInfo.InvariantCulture), true));

        return await CallMonitoringServiceAsync<string>("api/PowerAssist/DataLogCsv", parameters: parameters);
    }

    public async Task<MonitoringClientResponse<List<EventLogItem>>> EventLogAsync(
        string upsUniqueIdentifier,
        DateTime? beginDate = null,
        DateTime? endDate = null)
    {
        var parameters = new ParametersCollection();
        parameters.AddParameter(new QueryParameter("upsUniqueIdentifier", upsUniqueIdentifier, true));
        parameters.AddParameter(new QueryParameter("beginDate", beginDate?.ToString(CultureInfo.InvariantCulture), true));
        parameters.AddParameter(new QueryParameter("endDate", endDate?.ToString(CultureInfo.InvariantCulture), true));

        return await CallMonitoringServiceAsync<List<EventLogItem>>("api/PowerAssist/EventLog", parameters: parameters);
    }

    public async Task<MonitoringClientResponse<string>> EventLogCsvAsync(
        string upsUniqueIdentifier,
        DateTime? beginDate = null,
        DateTime? endDate = null)
    {
        var parameters = new ParametersCollection();
        parameters.AddParameter(new QueryParameter("upsUniqueIdentifier", upsUniqueIdentifier, true));
        parameters.AddParameter(new QueryParameter("beginDate", beginDate?.ToString(CultureInfo.InvariantCulture), true));
        parameters.AddParameter(new QueryParameter("endDate", endDate?.ToString(CultureInfo.InvariantCulture), true));

        return await CallMonitoringServiceAsync<string>("api/PowerAssist/EventLogCsv", parameters: parameters);
    }

    public async Task<MonitoringClientResponse<List<DataLogItem>>> TrendAsync(
        string upsUniqueIdentifier,
        long readingTypeId,
        int? phaseIndex,
        DateTime? beginDate,
        DateTime? endDate)
    {
        var parameters = new ParametersCollection();
        parameters.AddParameter(new QueryParameter("upsUniqueIdentifier", upsUniqueIdentifier, true));
        // upsUniqueIdentifier and readingTypeId are always given values, while phaseIndex and both
        // dates are passed as null values when absent.
        parameters.AddParameter(new QueryParameter("readingTypeId", readingTypeId.ToString(), true));
        parameters.AddParameter(new QueryParameter("phaseIndex", phaseIndex?.ToString(), true));
        parameters.AddParameter(new QueryParameter("beginDate", beginDate?.ToString(CultureInfo.InvariantCulture), true));
        parameters.AddParameter(new QueryParameter("endDate", endDate?.ToString(CultureInfo.InvariantCulture), true));

        return await CallMonitoringServiceAsync<List<DataLogItem>>("api/PowerAssist/Trend", parameters: parameters);
    }

    public async Task<MonitoringClientResponse<List<Lorlara.PowerAssist.UpsLogging.Reading.UpsItem>>> UpsAsync(
        string upsUniqueIdentifier)
    {
        var parameters = new ParametersCollection();
        parameters.AddParameter(new QueryParameter("upsUniqueIdentifier", upsUniqueIdentifier, true));

        return await CallMonitoringServiceAsync<List<Lorlara.PowerAssist.UpsLogging.Reading.UpsItem>>("api/PowerAssist/Ups", parameters: parameters);
    }

    public async Task<MonitoringClientResponse<bool>> UpsNameAsync(UpdateUpsNameRequest request)
        => await CallMonitoringServiceAsync<bool>("api/PowerAssist/UpsName", body: request);

    public async Task<MonitoringClientResponse<List<UpsSnmpDiscoveredItem>>> DiscoverSnmpUpsesAsync(SnmpDiscoveryRequest request)
        => await CallMonitoringServiceAsync<List<UpsSnmpDiscoveredItem>>("api/PowerAssist/DiscoverSnmpUpses", body: request);

    public async Task<MonitoringClientResponse<bool>> SendTestEmailAsync()
        => await CallMonitoringServiceAsync<bool>("api/PowerAssist/SendTestEmail");

    public async Task<MonitoringClientResponse<FileAccessValidationTypes>> ValidateFileAsync(
        string filePathToValidate)
    {
        var parameters = new ParametersCollection();
        // The path is sent as a query parameter with encoding enabled, so characters such as
        // separators and spaces are escaped in the URL.
        parameters.AddParameter(new QueryParameter("filePathToValidate", filePathToValidate, true));

        return await CallMonitoringServiceAsync<FileAccessValidationTypes>("api/PowerAssist/ValidateFile", parameters: parameters);
    }

    public async Task<MonitoringClientResponse<QrCodeData>> GetQrCodeData()
        => await CallMonitoringServiceAsync<QrCodeData>("api/PowerAssist/QrCode");

    public async Task<MonitoringClientResponse<bool>> TestSnmpConnectionAsync(SnmpUpsConfigItem configItem)
        => await CallMonitoringServiceAsync<bool>("api/PowerAssist/TestSnmpConnection", body: configItem);

    public async Task<MonitoringClientResponse<bool>> Ping()
        => await CallMonitoringServiceAsync<bool>("api/PowerAssist/Ping");

    public async Task<MonitoringClientResponse<bool>> PingServer()
        => await CallMonitoringServiceAsync<bool>("api/PowerAssist/PingServer");

    private RestClient RestClient
    {
        get
        {
            // Reuses the client built by an earlier call; after Dispose the field is null and a
            // new client is built below.
            if (_restClient != null)
            {
                return _restClient;
            }

            var httpClient = new HttpClient(new HttpClientHandler
            {
                ServerCertificateCustomValidationCallback = (_, _, _, _) => true,
            })
            {
                // The base address and timeout set here apply to every request made through this
                // client.
                BaseAddress = _baseAddress,
                Timeout = TimeSpan.FromSeconds(_overrideTimeoutSeconds),
            };

            // The true flag makes the RestClient dispose the HttpClient it wraps, so disposing
            // this class releases both.
            _restClient = new RestClient(httpClient, true);

            return _restClient;
        }
    }

    private async Task<MonitoringClientResponse<T>> CallMonitoringServiceAsync<T>(
        string resource,
        ParametersCollection? parameters = null,
        object? body = null)
    {
        try
        {
            // Whether a body is present decides the method: without a body the request is a GET
            // with optional query parameters, and with a body it is a POST carrying that body as
            // JSON.
            var request = body == null
                ? new RestRequest(resource)
                : new RestRequest(resource, Method.Post);

            if (body == null)
            {
                if (parameters != null)
                {
                    // Query parameters are applied only on the GET path and are ignored when a
                    // body is given.
                    request.AddOrUpdateParameters(parameters);
                }
            }
            else
            {
                request.AddJsonBody(body);
            }

            // Success and failure are read from the returned response's flags; any exception
            // thrown here falls to the catch below.
            var response = await RestClient.ExecuteAsync<T>(request);

            if (response.IsSuccessful)
            {
                // Data is kept only when the status code indicates success and is otherwise the
                // default for T; Error is always null on this path.
                return new MonitoringClientResponse<T>(
                    response.IsSuccessStatusCode ? response.Data : default,
                    null,
                    response.IsSuccessful);
            }

            // A non-empty body is read as a serialized PowerAssistError from the server. An empty
            // body yields an error built from the numeric HTTP status, its description and any
            // transport exception message, so an empty-bodied 404 gives code 404.
            var error = !string.IsNullOrEmpty(response.Content)
                ? JsonSerializer.Deserialize<PowerAssistError>(response.Content)
                : new PowerAssistError((int)response.StatusCode, response.StatusDescription,
                    response.ErrorException?.Message);

            return new MonitoringClientResponse<T>(
                default,
                error,
                false);
        }
        catch (Exception ex)
        {
            // Anything thrown above, including a body that is not valid PowerAssistError JSON,
            // becomes code 500 with the full exception text as the description and the inner
            // exception text as the detail, so callers get a failed response rather than an
            // exception.
            return new MonitoringClientResponse<T>(
                default,
                new PowerAssistError(500, ex.ToString(), ex.InnerException?.ToString()),
                false);
        }
    }

    public void Dispose()
    {
        // Clearing the field makes a second Dispose harmless and lets a later call rebuild the
        // client through the RestClient property.
        _restClient?.Dispose();
        _restClient = null;
    }
}
