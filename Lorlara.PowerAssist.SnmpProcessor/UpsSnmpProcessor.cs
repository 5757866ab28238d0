/*
 * Polls UPS units over SNMP, checks whether a host answers, and scans an IP range for supported
 * units. Two lazily built lookups map each OID to the UpsDeviceInformation or UpsStatus property
 * that it fills. GetUpsInformation sends one get per configured host and routes each returned
 * value through SetValue to a parser. For hosts that answer and pass the manufacturer filter, it
 * then sends follow-up gets for alarms and line voltages before computing derived status flags.
 * Every request uses the V1 messenger when the configured version is V1 and GetSnmpDataV3 for any
 * other version.
 */
using FlashReflection;

using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Messaging;

using Microsoft.Extensions.Caching.Memory;
using Lorlara.PowerAssist.CommonLib.Security;
using Lorlara.PowerAssist.Configuration;
using Lorlara.PowerAssist.Configuration.Data;
using Lorlara.PowerAssist.Configuration.Localization;
using Lorlara.PowerAssist.Contracts.Data;
using Lorlara.PowerAssist.Contracts.Data.Attributes;
using Lorlara.PowerAssist.Contracts.Data.Requests;
using Lorlara.PowerAssist.Contracts.Data.Ups;
using Lorlara.PowerAssist.SnmpProcessor.DataItems;
using Lorlara.PowerAssist.SnmpProcessor.Extensions;
using Lorlara.PowerAssist.SnmpProcessor.Parsers;

using Serilog;

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace Lorlara.PowerAssist.SnmpProcessor
{
    public partial class UpsSnmpProcessor
    {
        #region Fields

        /// <summary>
        /// These three scalar values are not mapped to properties. GetUpsInformation captures them
        /// separately as counts that decide whether, and how widely, the alarm and line follow-up
        /// requests are made.
        /// </summary>
        private const string _upsAlarmsPresent = ".1.3.6.1.2.1.33.1.6.1.0";
        private const string _inputNumLines = ".1.3.6.1.2.1.33.1.3.2.0";
        private const string _outputNumLines = ".1.3.6.1.2.1.33.1.4.3.0";

        /// <summary>
        /// Alarm constants are compared with the values returned by the alarm rows, not with
        /// request ids. This is why they carry no leading dot, unlike the ids that are queried.
        /// </summary>
        private const string _alarmUpsAlarmOutputBadOid = "1.3.6.1.2.1.33.1.6.3.7";
        private const string _alarmOutputOverloadOid = "1.3.6.1.2.1.33.1.6.3.8";
        private const string _alarmOnBypass = "1.3.6.1.2.1.33.1.6.3.9";
        private const string _alarmUpsOutputOffOid = "1.3.6.1.2.1.33.1.6.3.14";

        private const string _alarmShutdownPendingOid = "1.3.6.1.2.1.33.1.6.3.22";

        /// <summary>
        /// Discovery matches returned ids against these strings through a switch on the id text.
        /// _discoverableOids also holds them, with the model number first.
        /// </summary>
        private const string _modelNumberOid = "1.3.6.1.2.1.33.1.1.2.0";
        private const string _serialNumberOid = "1.3.6.1.4.1.476.1.42.3.9.20.1.20.1.2.1.4244";
        private const string _manufacturerOid = "1.3.6.1.2.1.33.1.1.1.0";

        /// <summary>
        /// Backing fields for the lazy properties below. A null value means the lookup has not yet
        /// been built.
        /// </summary>
        private ILookup<ObjectIdentifier, OidDeviceProperty> _upsStatusPropertyLookup;
        private ILookup<ObjectIdentifier, OidDeviceProperty> _upsDevicePropertyLookup;

        /// <summary>
        /// Sixteen fixed alarm-table rows, fetched only when the polled alarm count is above zero.
        /// Each row's value is tested against the alarm constants above.
        /// </summary>
        private List<Variable> _alarmVariables = new()
        {
            new Variable(new ObjectIdentifier(".1.3.6.1.2.1.33.1.6.2.1.2.1")),
            new Variable(new ObjectIdentifier(".1.3.6.1.2.1.33.1.6.2.1.2.2")),
            new Variable(new ObjectIdentifier(".1.3.6.1.2.1.33.1.6.2.1.2.3")),
            new Variable(new ObjectIdentifier(".1.3.6.1.2.1.33.1.6.2.1.2.5")),
            new Variable(new ObjectIdentifier(".1.3.6.1.2.1.33.1.6.2.1.2.6")),
            new Variable(new ObjectIdentifier(".1.3.6.1.2.1.33.1.6.2.1.2.7")),
            new Variable(new ObjectIdentifier(".1.3.6.1.2.1.33.1.6.2.1.2.8")),
            new Variable(new ObjectIdentifier(".1.3.6.1.2.1.33.1.6.2.1.2.9")),
            new Variable(new ObjectIdentifier(".1.3.6.1.2.1.33.1.6.2.1.2.10")),
            new Variable(new ObjectIdentifier(".1.3.6.1.2.1.33.1.6.2.1.2.13")),
            new Variable(new ObjectIdentifier(".1.3.6.1.2.1.33.1.6.2.1.2.14")),
            new Variable(new ObjectIdentifier(".1.3.6.1.2.1.33.1.6.2.1.2.16")),
            new Variable(new ObjectIdentifier(".1.3.6.1.2.1.33.1.6.2.1.2.18")),
            new Variable(new ObjectIdentifier(".1.3.6.1.2.1.33.1.6.2.1.2.19")),
            new Variable(new ObjectIdentifier(".1.3.6.1.2.1.33.1.6.2.1.2.22")),
            new Variable(new ObjectIdentifier(".1.3.6.1.2.1.33.1.6.2.1.2.24"))
        };

        /// <summary>
        /// The order matters: TestSnmpConnection inspects only element 0 of the response, so the
        /// connection test depends on the model number value.
        /// </summary>
        private List<Variable> _discoverableOids = new()
        {
            new Variable(new ObjectIdentifier(_modelNumberOid)),
            new Variable(new ObjectIdentifier(_serialNumberOid)),
            new Variable(new ObjectIdentifier(_manufacturerOid))
        };

        #endregion Fields

        #region Properties

        /// <summary>
        /// Built on first read from properties of UpsStatus that carry an OidAttribute. It is
        /// cached afterwards, so later changes to the attributes are not picked up.
        /// </summary>
        protected ILookup<ObjectIdentifier, OidDeviceProperty> UpsStatusPropertyLookup
        {
            get
            {
                if (_upsStatusPropertyLookup != null)
                {
                    return _upsStatusPropertyLookup;
                }

                var oidPropertyList = new List<OidDeviceProperty>();

                var upsStatusReflectionType = ReflectionCache.Instance.GetReflectionType<UpsStatus>();
                BuildOidPropertyCollection(upsStatusReflectionType, oidPropertyList);

                // A lookup rather than a dictionary, so two properties sharing one OID do not
                // throw. SetValue only ever uses the first of them.
                _upsStatusPropertyLookup = oidPropertyList.ToLookup(oid => oid.Oid);

                return _upsStatusPropertyLookup;
            }
        }

        /// <summary>
        /// Same lazy scheme as the status lookup, built over UpsDeviceInformation properties.
        /// SetValue consults this lookup before the status one, so a device mapping wins when both
        /// lookups contain an OID.
        /// </summary>
        protected ILookup<ObjectIdentifier, OidDeviceProperty> UpsDevicePropertyLookup
        {
            get
            {
                if (_upsDevicePropertyLookup != null)
                {
                    return _upsDevicePropertyLookup;
                }

                var oidPropertyList = new List<OidDeviceProperty>();

                var upsDeviceReflectionType = ReflectionCache.Instance.GetReflectionType<UpsDeviceInformation>();
                _ = ReflectionCache.Instance.GetReflectionType<UpsStatus>();
                BuildOidPropertyCollection(upsDeviceReflectionType, oidPropertyList);
                _upsDevicePropertyLookup = oidPropertyList.ToLookup(oid => oid.Oid);

                return _upsDevicePropertyLookup;
            }
        }

        #endregion Properties


        /// <summary>
        /// Returns true only when the host answers and the first requested value, the model number,
        /// is a real value rather than a NoSuchObject, NoSuchInstance or Null marker. Any
        /// exception, including a bad host address or a failed decrypt, is logged and reported as
        /// false.
        /// </summary>
        public bool TestSnmpConnection(SnmpUpsConfigItem configItemToTest, int snmpTimeoutMs)
        {
            try
            {
                IList<Variable> rawUpsDataReceived = null;

                if (configItemToTest.SnmpVersion == SnmpUpsConfigItem.SnmpVersionTypes.V1)
                {
                    // The community string is stored encrypted and is decrypted with UpsRsa just
                    // before the request is sent.
                    rawUpsDataReceived = Messenger.Get(VersionCode.V1, new IPEndPoint(IPAddress.Parse(configItemToTest.HostName), configItemToTest.Port), new OctetString(UpsRsa.Decrypt(configItemToTest.V1V2Connection.PublicCommunityString)),
                        _discoverableOids, snmpTimeoutMs);
                }
                else
                {
                    rawUpsDataReceived = GetSnmpDataV3(configItemToTest.HostName, configItemToTest, _discoverableOids, snmpTimeoutMs, true);
                }

                // An empty response gives false before the first element is indexed, because &&
                // short-circuits. A response whose first value is NoSuchObject also gives false,
                // even when later values are present.
                return rawUpsDataReceived.Count > 0 && rawUpsDataReceived[0].Data.TypeCode != SnmpType.NoSuchObject
                && rawUpsDataReceived[0].Data.TypeCode != SnmpType.NoSuchInstance && rawUpsDataReceived[0].Data.TypeCode != SnmpType.Null;
            }
            catch (Exception ex)
            {
                Log.ForContext<UpsSnmpProcessor>().Error(ex, "Error during Test SNMP Connection");
                return false;
            }
        }
        /// <summary>
        /// Builds one UpsDeviceInformation per configured host with a non-blank host name. Hosts
        /// that answer but fail the manufacturer filter are left out of the result. Hosts that do
        /// not answer are included and flagged as not communicating.
        /// </summary>
        public List<UpsDeviceInformation> GetUpsInformation(ServerConnectionConfigItem configuration)
        {
            List<UpsDeviceInformation> deviceList = new();

            try
            {
                // A single request carries every mapped device OID, every mapped status OID and
                // the three count scalars. This lets one round trip per host fill most fields.
                List<Variable> allSnmpVariables = UpsDevicePropertyLookup.Select(p => new Variable(p.Key)).ToList();
                allSnmpVariables.AddRange(UpsStatusPropertyLookup.Select(p => new Variable(p.Key)).ToList());
                allSnmpVariables.Add(new Variable(new ObjectIdentifier(_upsAlarmsPresent)));
                allSnmpVariables.Add(new Variable(new ObjectIdentifier(_inputNumLines)));
                allSnmpVariables.Add(new Variable(new ObjectIdentifier(_outputNumLines)));

                // The index is incremented for each host, including hosts later dropped by the
                // manufacturer filter. With hosts A, B and C where B is dropped, the result holds
                // indexes 1 and 3.
                int upsDiscoveredOrderIdx = 1;
                var alarmsPresentObjectIdentifier = new ObjectIdentifier(_upsAlarmsPresent);
                uint presentAlarmCount = 0;

                ObjectIdentifier inputLineCountObjectIdentifier = new ObjectIdentifier(_inputNumLines);
                ObjectIdentifier outputLineCountObjectIdentifier = new ObjectIdentifier(_outputNumLines);
                uint inputLineCount = 0;
                uint outputLineCount = 0;

                configuration.SnmpConnection.SnmpUpses.Where(ups => !string.IsNullOrWhiteSpace(ups.HostName)).ToList().ForEach(upsConfigItem =>
                {
                    IList<Variable> upsVariablesList = new List<Variable>();
                    // The counters are shared across iterations of the lambda. They are reset here
                    // so that a host that returns no count does not inherit the previous host's
                    // values.
                    presentAlarmCount = inputLineCount = outputLineCount = 0;

                    try
                    {
                        if (upsConfigItem.SnmpVersion == SnmpUpsConfigItem.SnmpVersionTypes.V1)
                        {
                            upsVariablesList = Messenger.Get(VersionCode.V1, new IPEndPoint(IPAddress.Parse(upsConfigItem.HostName), upsConfigItem.Port),
                                new OctetString(UpsRsa.Decrypt(upsConfigItem.V1V2Connection.PublicCommunityString)), allSnmpVariables, configuration.SnmpConnection.SnmpTimeoutMilliseconds);
                        }
                        else
                        {
                            upsVariablesList = GetSnmpDataV3(upsConfigItem.HostName, upsConfigItem, allSnmpVariables, configuration.SnmpConnection.SnmpTimeoutMilliseconds, true);
                        }

                    }
                    catch (Exception e)
                    {
                        // A failed request is logged and leaves upsVariablesList empty. The device
                        // is then reported below as not communicating, and the remaining hosts are
                        // still processed.
                        Log.ForContext<UpsSnmpProcessor>().Error(e, "Error while retrieving data from " + upsConfigItem.HostName);
                    }

                    var upsDevice = new UpsDeviceInformation { UpsUniqueIdentifier = upsConfigItem.HostName, UpsDiscoveredOrderIdx = upsDiscoveredOrderIdx++ };

                    // A non-communicating device gets the localized "Service.Unknown" model
                    // number, while a communicating one starts with an empty string that SetValue
                    // may overwrite.
                    upsDevice.UpsNotCommunicating = upsVariablesList.Count == 0;
                    upsDevice.ModelNumber = upsDevice.UpsNotCommunicating ? LocalizerHelper.GetLocalizedString("Service.Unknown") : string.Empty;
                    upsDevice.ConnectionTypeId = 3;

                    // No communication so skip this device
                    if (upsDevice.UpsNotCommunicating)
                    {
                        deviceList.Add(upsDevice);
                        return;
                    }

                    foreach (var upsVariable in upsVariablesList)
                    {
                        // Values with a missing-object, missing-instance or Null type are skipped,
                        // so the matching properties keep their defaults.
                        if (upsVariable.Data.TypeCode != SnmpType.NoSuchObject && upsVariable.Data.TypeCode != SnmpType.NoSuchInstance &&
                            upsVariable.Data.TypeCode != SnmpType.Null)
                        {
                            // The three count scalars are captured here instead of going to
                            // SetValue. They have no property mapping and are needed for the
                            // follow-up requests.
                            if (upsVariable.Id == alarmsPresentObjectIdentifier)
                            {
                                presentAlarmCount = upsVariable.Data.GetValue<uint>();
                            }
                            else if (upsVariable.Id == inputLineCountObjectIdentifier)
                            {
                                inputLineCount = upsVariable.Data.GetValue<uint>();
                            }
                            else if (upsVariable.Id == outputLineCountObjectIdentifier)
                            {
                                outputLineCount = upsVariable.Data.GetValue<uint>();
                            }
                            else
                            {
                                // Every other returned value is resolved through the device and
                                // status lookups and written by a parser chosen for the target
                                // property.
                                SetValue(upsDevice, upsVariable);
                            }
                        }
                    }

                    //Since we might have timed off then we need to make sure we don't have the cached or default shipped
                    // we need to know it has timed out
                    if (upsDevice.Status.RemainingCapacityInPercent == int.MaxValue || upsDevice.Status.PercentLoad == int.MaxValue)
                    {
                        // The status is replaced wholesale, so partly filled values from this poll
                        // are discarded along with the sentinel values.
                        upsDevice.Status = new UpsStatus();
                        upsDevice.UpsNotCommunicating = true;
                        deviceList.Add(upsDevice);
                        return;
                    }

                    // The manufacturer comes from the values just parsed, so this check must
                    // follow the loop. Devices that fail it are not added at all.
                    if (!IsAltariaManufactured(upsDevice.Manufacturer, configuration.SnmpConnection.SupportedUpsManufacturerString))
                    {
                        return;
                    }

                    // ProcessAlarms can set OutputSource to Bypass, and SetDerivedPropertyValues
                    // reads OutputSource, so the calls must stay in this order. Each follow-up is
                    // a separate SNMP round trip, and any exception propagates out of
                    // GetUpsInformation.
                    ProcessAlarms(upsConfigItem, upsDevice, presentAlarmCount, configuration.SnmpConnection.SnmpTimeoutMilliseconds);
                    ProcessInputOutputLines(upsConfigItem, upsDevice, inputLineCount, outputLineCount, configuration.SnmpConnection.SnmpTimeoutMilliseconds);
                    SetDerivedPropertyValues(upsDevice);
                    deviceList.Add(upsDevice);
                });
                return deviceList;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Scans every address in the requested range in parallel and returns the units whose
        /// manufacturer matches the supported list. Each address costs one get of the mapped device
        /// OIDs, bounded by the auto-discover timeout.
        /// </summary>
        public List<UpsSnmpDiscoveredItem> DiscoverSnmpUpsDevices(SnmpDiscoveryRequest discoveryRequest, int snmpAutoDiscoverTimeoutMilliseconds, string supportedSnmpUpsManufacturersString)
        {
            IEnumerable<string> ipsToProcessInParallel = CommonLib.IpAddressUtilities.IpRangeFinder.GetIpRange(IPAddress.Parse(discoveryRequest.BeginIpAddress), IPAddress.Parse(discoveryRequest.EndIpAddress));
            // The parallel workers add to this collection concurrently. The returned list order is
            // therefore not tied to address order.
            var discoveredDevices = new ConcurrentBag<UpsSnmpDiscoveredItem>();
            Parallel.ForEach(ipsToProcessInParallel, (address) =>
            {
                try
                {
                    IList<Variable> variableList = new List<Variable>();


                    if (discoveryRequest.SnmpConfiguration.SnmpVersion == SnmpUpsConfigItem.SnmpVersionTypes.V1)
                    {
                        // Here the community string from the request is sent as given, whereas the
                        // configured-host paths decrypt theirs first.
                        variableList = Messenger.Get(VersionCode.V1, new IPEndPoint(IPAddress.Parse(address), discoveryRequest.SnmpConfiguration.Port),
                            new OctetString(discoveryRequest.SnmpConfiguration.V1V2Connection.PublicCommunityString), UpsDevicePropertyLookup.Select(p => new Variable(p.Key)).ToList(), snmpAutoDiscoverTimeoutMilliseconds);
                    }
                    else
                    {
                        variableList = GetSnmpDataV3(address, discoveryRequest.SnmpConfiguration, UpsDevicePropertyLookup.Select(p => new Variable(p.Key)).ToList(), snmpAutoDiscoverTimeoutMilliseconds, false);
                    }

                    // An empty response means no SNMP agent answered at this address, so the
                    // address is skipped silently.
                    if (variableList.Count == 0)
                    {
                        return;
                    }

                    string manufacturer = string.Empty;
                    string model = string.Empty;
                    string serialNumber = string.Empty;

                    foreach (var variable in variableList)
                    {
                        // The first missing or Null value ends the scan of this response. Fields
                        // that were not yet reached keep their empty defaults.
                        if (variable.Data.TypeCode == SnmpType.NoSuchObject || variable.Data.TypeCode == SnmpType.NoSuchInstance || variable.Data.TypeCode == SnmpType.Null)
                        {
                            break;
                        }

                        // Only the manufacturer, model and serial ids are read. Any other mapped
                        // device OID in the response is ignored.
                        switch (variable.Id.ToString())
                        {
                            case _manufacturerOid:
                                manufacturer = variable.Data.GetValue<string>();
                                break;
                            case _modelNumberOid:
                                model = variable.Data.GetValue<string>();
                                break;
                            case _serialNumberOid:
                                serialNumber = variable.Data.GetValue<string>();
                                break;
                        }
                    }

                    Log.Logger.Information($"Found Device at IP {address} => {manufacturer} : Model Number {model} : Serial Number: {serialNumber}");

                    // An empty manufacturer never matches, because empty entries are removed from
                    // the supported list and an empty string contains no non-empty entry.
                    if (!IsAltariaManufactured(manufacturer, supportedSnmpUpsManufacturersString))
                    {
                        Log.Logger.Information($"\tDetermined that {manufacturer} is not in the list {supportedSnmpUpsManufacturersString}");
                        return;
                    }

                    // Add only Altaria Supported Item
                    Log.Logger.Information($"\tDetermined that {manufacturer} is a Altaria listed manufacturer...so adding it to discovered list");
                    discoveredDevices.Add(new UpsSnmpDiscoveredItem { IpAddress = address, Model = model, SerialNumber = serialNumber });
                }
                catch (Exception ex)
                {
                    // Per-address failures, such as a timeout or a bad address, are logged at
                    // Information level and do not stop the other addresses.
                    Log.Logger.Information("Looking for Device at IP " + address + " => generated error " + ex.Message);
                }

            });

            return discoveredDevices.ToList<UpsSnmpDiscoveredItem>();
        }
        /// <summary>
        /// Case-insensitive substring test of the manufacturer against a semicolon-separated list.
        /// With the list "ABC;;Xyz" and the manufacturer "XYZ Corp", the entries become "abc" and
        /// "xyz", and "xyz corp" contains "xyz", so the result is true. A null manufacturer or null
        /// list gives false.
        /// </summary>
        private bool IsAltariaManufactured(string manufacturer , string supportedSnmpUpsManufacturerString)
        {
            List<string>? supportedManufacturers = supportedSnmpUpsManufacturerString?.ToLower().Split(";", StringSplitOptions.RemoveEmptyEntries).ToList();
            string? lowerManufacturer = manufacturer?.ToLower();
            if (lowerManufacturer == null || supportedManufacturers == null)
            {
                return false;
            }
            return supportedManufacturers.Any(m => lowerManufacturer.Contains(m));

        }

        /// <summary>
        /// Fetches per-line voltages in one request and appends them to the status voltage lists in
        /// response order. Line indexes start at 1, so an input count of 3 requests the rows ending
        /// in .1, .2 and .3.
        /// </summary>
        private void ProcessInputOutputLines(SnmpUpsConfigItem upsConfigItem, UpsDeviceInformation upsDevice, uint inputLineCount, uint outputLineCount, int snmpTimeoutMilliseconds)
        {
            List<Variable> lineVariables = new();
            // Remembering which ids belong to input and which to output lets a single combined
            // response be split back into the two lists.
            List<ObjectIdentifier> inputobjIdentifiers = new();
            List<ObjectIdentifier> outputobjIdentifiers = new();

            // input lines - first one is 1
            if (inputLineCount != 0)
            {
                for (int i = 0; i < inputLineCount; i++)
                {
                    // The row index is i + 1 because the table rows are numbered from 1 while the
                    // loop counts from 0.
                    ObjectIdentifier currObjIdentifier = new($".1.3.6.1.2.1.33.1.3.3.1.3.{i + 1}");
                    inputobjIdentifiers.Add(currObjIdentifier);
                    lineVariables.Add(new Variable(currObjIdentifier));
                }
            }
            // output lines - first one is 1
            if (outputLineCount != 0)
            {
                for (int i = 0; i < outputLineCount; i++)
                {
                    ObjectIdentifier currObjIdentifier = new($".1.3.6.1.2.1.33.1.4.4.1.2.{i + 1}");
                    outputobjIdentifiers.Add(currObjIdentifier);
                    lineVariables.Add(new Variable(currObjIdentifier));
                }
            }

            IList<Variable> snmpResponses;
            // The same version choice as the main poll, repeated because this is a separate
            // request to the same host.
            if (upsConfigItem.SnmpVersion == SnmpUpsConfigItem.SnmpVersionTypes.V1)
            {
                snmpResponses = Messenger.Get(VersionCode.V1, new IPEndPoint(IPAddress.Parse(upsConfigItem.HostName), upsConfigItem.Port), new OctetString(UpsRsa.Decrypt(upsConfigItem.V1V2Connection.PublicCommunityString)), lineVariables, snmpTimeoutMilliseconds);
            }
            else
            {
                snmpResponses = GetSnmpDataV3(upsConfigItem.HostName, upsConfigItem, lineVariables, snmpTimeoutMilliseconds, true);
            }

            foreach (var upsDataResult in snmpResponses)
            {
                // Rows that the agent reports as missing are skipped. The voltage lists can
                // therefore be shorter than the line counts.
                if (upsDataResult.Data.TypeCode != SnmpType.NoSuchObject && upsDataResult.Data.TypeCode != SnmpType.NoSuchInstance && upsDataResult.Data.TypeCode != SnmpType.Null)
                {
                    if (inputobjIdentifiers.Any(i => i == upsDataResult.Id))
                    {
                        // Values are appended, not assigned, so the lists must start empty for
                        // each device; here they belong to the status created for this device.
                        upsDevice.Status.InputVoltages.Voltages.Add(upsDataResult.Data.GetValue<uint>());
                    }
                    if (outputobjIdentifiers.Any(i => i == upsDataResult.Id))
                    {
                        upsDevice.Status.OutputVoltages.Voltages.Add(upsDataResult.Data.GetValue<uint>());
                    }
                }
            }
        }

        /// <summary>
        /// With a non-zero alarm count, each status flag is true when any of the fixed alarm rows
        /// holds the matching alarm value. With a zero count, no request is made and the flags are
        /// set to the no-alarm state.
        /// </summary>
        private void ProcessAlarms(SnmpUpsConfigItem upsConfigItem, UpsDeviceInformation upsDevice, uint alarmCount, int snmpTimeoutMilliseconds)
        {
            if (alarmCount > 0)
            {
                IList<Variable> snmpResponses;
                if (upsConfigItem.SnmpVersion == SnmpUpsConfigItem.SnmpVersionTypes.V1)
                {
                    // All sixteen rows are requested whatever the count, so rows past the active
                    // alarms come back in whatever form the agent uses for absent entries.
                    snmpResponses = Messenger.Get(VersionCode.V1, new IPEndPoint(IPAddress.Parse(upsConfigItem.HostName), upsConfigItem.Port), new OctetString(UpsRsa.Decrypt(upsConfigItem.V1V2Connection.PublicCommunityString)), _alarmVariables, snmpTimeoutMilliseconds);
                }
                else
                {
                    snmpResponses = GetSnmpDataV3(upsConfigItem.HostName, upsConfigItem, _alarmVariables, snmpTimeoutMilliseconds, true);
                }

                // IsUpsOn is the inverse of the output-off alarm, so it is true unless that alarm
                // is present.
                upsDevice.Status.IsUpsOn = !snmpResponses.Any(d => d.Data.GetValue<string>() == _alarmUpsOutputOffOid);
                upsDevice.Status.VoltageIsOutOfRange = snmpResponses.Any(d => d.Data.GetValue<string>() == _alarmUpsAlarmOutputBadOid);
                upsDevice.Status.IsOverload = snmpResponses.Any(d => d.Data.GetValue<string>() == _alarmOutputOverloadOid);
                upsDevice.Status.IsShutDownImminent = snmpResponses.Any(d => d.Data.GetValue<string>() == _alarmShutdownPendingOid);

                // OutputSource is only ever overwritten to Bypass. Without that alarm, it keeps
                // the value parsed in the main poll.
                if (snmpResponses.Any(d => d.Data.GetValue<string>() == _alarmOnBypass))
                {
                    upsDevice.Status.OutputSource = UpsStatus.OutputSourceTypes.Bypass;
                }
            }
            else
            {
                // OutputSource is not touched in this branch, so it keeps its polled value.
                upsDevice.Status.IsUpsOn = true;
                upsDevice.Status.VoltageIsOutOfRange = false;
                upsDevice.Status.IsOverload = false;
                upsDevice.Status.IsShutDownImminent = false;
            }
        }

        /// <summary>
        /// Computes flags from values already set by the poll and the alarm pass. With
        /// RemainingCapacityInPercent at 100, FullyCharged is true, so IsCharging is false even on
        /// Normal output.
        /// </summary>
        private void SetDerivedPropertyValues(UpsDeviceInformation upsDevice)
        {
            upsDevice.Status.FullyCharged = upsDevice.Status.RemainingCapacityInPercent == 100;

            // Normal, Eco and Bypass all count as AC present. Any other source, including
            // OnBattery, gives false.
            upsDevice.Status.IsAcPresent = upsDevice.Status.OutputSource == UpsStatus.OutputSourceTypes.Normal || upsDevice.Status.OutputSource == UpsStatus.OutputSourceTypes.Eco || upsDevice.Status.OutputSource == UpsStatus.OutputSourceTypes.Bypass;
            // By calling singular property after all have been queried, this determines if the battery is charging
            upsDevice.Status.IsCharging = !upsDevice.Status.FullyCharged.GetValueOrDefault(false) && upsDevice.Status.OutputSource == UpsStatus.OutputSourceTypes.Normal;
            upsDevice.Status.IsDischarging = upsDevice.Status.OutputSource == UpsStatus.OutputSourceTypes.OnBattery;
        }

        /// <summary>
        /// Routes one returned value to the property mapped to its OID. Values with an OID in
        /// neither lookup are ignored.
        /// </summary>
        private void SetValue(UpsDeviceInformation deviceInfo, Variable snmpData)
        {
            IUpsSnmpValueParser parser;
            bool isDevice = true;

            // FirstOrDefault on a lookup group returns null when the OID is absent, because
            // indexing an ILookup with a missing key yields an empty sequence rather than
            // throwing.
            OidDeviceProperty oidProperty = UpsDevicePropertyLookup[snmpData.Id].FirstOrDefault();
            if (oidProperty == null)
            {
                isDevice = false;
                oidProperty = UpsStatusPropertyLookup[snmpData.Id].FirstOrDefault();

                // Should be one or the other...if not then just return since nothing to set
                if (oidProperty == null)
                {
                    return;
                }
            }

            // The parser is chosen by the target property, not by the SNMP type of the value. The
            // parser therefore decides how to convert the raw data.
            parser = UpsSnmpParsingFactory.GetParser(oidProperty.Property);

            // The third argument is true when the property belongs to UpsStatus. It tells the
            // parser to write into deviceInfo.Status rather than deviceInfo itself.
            parser.SetValue(oidProperty, deviceInfo, !isDevice, snmpData);
        }

        /// <summary>
        /// Collects every property that carries an OidAttribute with a non-empty OidList and keys
        /// each entry by the attribute's Oid value.
        /// </summary>
        private void BuildOidPropertyCollection(ReflectionType reflectionType, List<OidDeviceProperty> oidPropertyList)
        {
            foreach (var refProp in reflectionType.Properties)
            {
                // SingleOrDefault throws if a property carries more than one OidAttribute, so each
                // mapped property must have exactly one.
                var oidAttribute = refProp.Attributes.OfType<OidAttribute>().SingleOrDefault();

                if (oidAttribute != null && oidAttribute.OidList.Count != 0)
                {
                    // Only the attribute's Oid becomes the lookup key. Other entries in OidList
                    // are kept on the stored attribute but not indexed here.
                    oidPropertyList.Add(new OidDeviceProperty() { Oid = new ObjectIdentifier(oidAttribute.Oid), OidAttribute = oidAttribute, Property = refProp });
                }
            }
        }
    }
}
