using Lextm.SharpSnmpLib;

using Lorlara.PowerAssist.SnmpProcessor.Extensions;

using Lorlara.PowerAssist.Contracts.Data;

namespace Lorlara.PowerAssist.SnmpProcessor.Parsers;
#nullable enable

/// <summary>
/// Parses string data item from an SNMP response
/// </summary>
internal class StringValueParser : ValueParserBase, IUpsSnmpValueParser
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
        // Without a converter the raw text is stored. OctetString and ObjectIdentifier give their
        // text form, numeric types their decimal text, and unsupported types null.
        var val = (prop.OidAttribute.GetConverter<string>()?.Convert(snmpDataItem.Data.GetValue<string>()) ?? snmpDataItem.Data.GetValue<string>());
        if (statusProperty)
        {
            // The same target choice as the other parsers: Status for status properties, the
            // record itself otherwise.
            prop.Property.SetValue(deviceInfo.Status, val);
            return;
        }
        prop.Property.SetValue(deviceInfo, val);
    }
}
