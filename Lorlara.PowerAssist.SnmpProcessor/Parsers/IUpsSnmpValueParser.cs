/*
 * Contract the type-specific parsers share: convert one SNMP variable and write it to the device
 * information or its Status.
 */
using Lextm.SharpSnmpLib;

using Lorlara.PowerAssist.SnmpProcessor.Extensions;

using Lorlara.PowerAssist.Contracts.Data;


namespace Lorlara.PowerAssist.SnmpProcessor.Parsers;
#nullable enable

interface IUpsSnmpValueParser
{
    void SetValue(Lorlara.PowerAssist.SnmpProcessor.DataItems.OidDeviceProperty prop, UpsDeviceInformation deviceInfo, bool statusProperty, Variable snmpDataItem);
}
