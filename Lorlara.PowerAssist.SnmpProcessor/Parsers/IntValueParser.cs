using System;

using Lextm.SharpSnmpLib;

using Lorlara.PowerAssist.SnmpProcessor.Extensions;

using Lorlara.PowerAssist.Contracts.Data;


namespace Lorlara.PowerAssist.SnmpProcessor.Parsers;
#nullable enable

/// <summary>
/// Parses int data item from an SNMP response
/// </summary>
internal class IntValueParser : ValueParserBase, IUpsSnmpValueParser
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
        // The factory also routes short and enum properties here, so the value is always read as
        // int first and then fitted to the property type below.
        var val = (prop.OidAttribute.GetConverter<int>()?.Convert(snmpDataItem.Data.GetValue<int>()) ?? snmpDataItem.Data.GetValue<int>());
        // An enum property needs the int boxed as that enum type, so a reading of 2 becomes
        // the enum member whose value is 2.
        var value = prop.Property.PropertyType.BaseType == typeof(Enum) ? Enum.ToObject(prop.Property.PropertyType, val) : Convert.ChangeType(val, Nullable.GetUnderlyingType(prop.Property.PropertyType) ?? prop.Property.PropertyType);
        if (statusProperty)
        {
            prop.Property.SetValue(deviceInfo.Status, value);
            return;
        }
        prop.Property.SetValue(deviceInfo, value);
    }
}
