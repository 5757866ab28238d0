/*
 * Pairs an SNMP object identifier with a reflected property and its OID attribute. The value
 * parsers take the converter from the attribute and write the value through the property.
 */
using FlashReflection;

using Lextm.SharpSnmpLib;

using Serilog;

using Lorlara.PowerAssist.Contracts.Data;
using Lorlara.PowerAssist.Contracts.Data.Attributes;


namespace Lorlara.PowerAssist.SnmpProcessor.DataItems
{
    #nullable enable
    /// <summary>
    /// Maps OID to DeviceInformation object property
    /// </summary>
    public class OidDeviceProperty
    {
        public ObjectIdentifier? Oid { get; set; }
        public ReflectionProperty? Property { get; set; }
        public OidAttribute? OidAttribute { get; set; }
    }
}
