using Lextm.SharpSnmpLib;

using Lorlara.PowerAssist.SnmpProcessor.Extensions;

using Lorlara.PowerAssist.Contracts.Data;


namespace Lorlara.PowerAssist.SnmpProcessor.Parsers;
#nullable enable

/// <summary>
/// Parses double data item from an SNMP response
/// </summary>
internal class DoubleValueParser : ValueParserBase, IUpsSnmpValueParser
{
    /// <summary>
    /// Parses the data item and sets the corresponding property of the UPS device information
    /// </summary>
    /// <param name="prop">The reflection property containing OID information</param>
    /// <param name="deviceInfo">The UPS device information object</param>
    /// <param name="statusProperty">A flag indicating whether the property belongs to UpsStatus object</param>
    /// <param name="snmpDataItem">The SNMP data item to parse</param>
    public void SetValue(Lorlara.PowerAssist.SnmpProcessor.DataItems.OidDeviceProperty prop, UpsDeviceInformation deviceInfo, bool statusProperty, Variable snmpDataItem)
    {
        // The converter receives the value already cast to double, so it can scale it. Without a
        // converter the unscaled SNMP number is stored; an unsupported SNMP type yields 0.
        var val = (prop.OidAttribute.GetConverter<double>()?.Convert(snmpDataItem.Data.GetValue<double>()) ?? snmpDataItem.Data.GetValue<double>());
        if (statusProperty)
        {
            // Status-flagged properties are written to deviceInfo.Status, which must not be null
            // here.
            prop.Property.SetValue(deviceInfo.Status, val);
            return;
        }
        prop.Property.SetValue(deviceInfo, val);
    }
}
