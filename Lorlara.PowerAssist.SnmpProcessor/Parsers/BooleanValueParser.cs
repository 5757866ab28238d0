using Lextm.SharpSnmpLib;

using Lorlara.PowerAssist.SnmpProcessor.Extensions;

using Lorlara.PowerAssist.Contracts.Data;


namespace Lorlara.PowerAssist.SnmpProcessor.Parsers;
#nullable enable

/// <summary>
/// Parses a boolean data item from an SNMP response
/// </summary>
internal class BooleanValueParser : IUpsSnmpValueParser
{
    /// <summary>
    /// Parses the data item and sets the corresponding property of the UPS device information
    /// </summary>
    /// <param name="prop">The reflection property containing OID information</param>
    /// <param name="deviceInfo">The UPS device information object</param>
    /// <param name="statusProperty">A flag indicating whether the property belongs to UpsStatus object</param>
    /// <param name="snmpDataItem">The SNMP data item to parse</param>
    public void SetValue(DataItems.OidDeviceProperty prop, UpsDeviceInformation deviceInfo, bool statusProperty, Variable snmpDataItem)
    {
        // A converter on the OID attribute receives the raw value as object and decides the
        // result. Without one, the SNMP value is cast with Convert.ChangeType, so an Integer32 of
        // zero becomes false and any non-zero value true.
        var val = (prop.OidAttribute.GetConverter<bool>()?.Convert(snmpDataItem.Data.GetValue<object>()) ?? snmpDataItem.Data.GetValue<bool>());
        if (statusProperty)
        {
            // Status properties live on the nested Status object, so the target instance is
            // swapped rather than the property.
            prop.Property.SetValue(deviceInfo.Status, val);
            return;
        }
        prop.Property.SetValue(deviceInfo, val);
    }
}
