using System;
using System.Collections.Generic;

using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Security;

using Lorlara.PowerAssist.Configuration.Data;


namespace Lorlara.PowerAssist.SnmpProcessor.Extensions
{
    #nullable enable

    /// <summary>
    /// Provides simple extension methods for use within this assembly
    /// </summary>
    public static class ExtensionMethods
    {
        /// <summary>
        /// A convenience method wrapper that allows casting an <see cref="ISnmpData"/> object to
        /// a concrete instance of <paramref name="data"/>
        /// </summary>
        /// <typeparam name="T">The type to cast the <paramref name="data"/> to</typeparam>
        /// <param name="data">The ISnmpData object to cast</param>
        /// <returns>The value of the SNMP query result</returns>
        public static T? GetValue<T>(this ISnmpData data)
        {
            // Unsigned SNMP counters and gauges go through Convert.ChangeType. A value too large
            // for T, such as a Counter32 above int.MaxValue requested as int, throws
            // OverflowException.
            T? val;
            switch (data)
            {
                case Counter32 num:
                    val = (T)Convert.ChangeType(num.ToUInt32(), typeof(T));
                    break;
                case Counter64 num:
                    val = (T)Convert.ChangeType(num.ToUInt64(), typeof(T));
                    break;
                case Gauge32 num:
                    val = (T)Convert.ChangeType(num.ToUInt32(), typeof(T));
                    break;
                case Integer32 num:
                    val = (T)Convert.ChangeType(num.ToInt32(), typeof(T));
                    break;
                
                // Asking for a number from an OctetString parses its text, so non-numeric text
                // throws FormatException.
                case OctetString oc:
                    val = (T)Convert.ChangeType(oc.ToString(), typeof(T));
                    break;
                case ObjectIdentifier ob:
                    val = (T)Convert.ChangeType(ob.ToString(), typeof(T));
                    break;
                // Unhandled SNMP types such as Null or TimeTicks give default(T): null for string,
                // 0 for numbers, false for bool.
                default:
                    val = default;
                    break;
            }
            return val;
        }

        /// <summary>
        /// Converts the Snmpv3 authentication type to an instance authentication provider
        /// interface;
        /// </summary>
        /// <param name="source">An instance of the <see cref="SnmpV3ConnectionConfigItem.Snmpv3AuthenticationTypes"/> enum</param>
        /// <param name="secret">The snmp authentication secret (password)</param>
        /// <returns>An authentication provider interface</returns>
        /// <exception cref="NotSupportedException">If <paramref name="source"/> is not a valid enum member</exception>
        internal static IAuthenticationProvider? ToAuthenticationProvider(this SnmpV3ConnectionConfigItem.Snmpv3AuthenticationTypes source, string secret)
            => source switch
            {
                SnmpV3ConnectionConfigItem.Snmpv3AuthenticationTypes.None => null,
                SnmpV3ConnectionConfigItem.Snmpv3AuthenticationTypes.Md5 => new MD5AuthenticationProvider(new OctetString(secret)),
                SnmpV3ConnectionConfigItem.Snmpv3AuthenticationTypes.Sha1 => new SHA1AuthenticationProvider(new OctetString(secret)),
                SnmpV3ConnectionConfigItem.Snmpv3AuthenticationTypes.Sha256 => new SHA256AuthenticationProvider(new OctetString(secret)),
                SnmpV3ConnectionConfigItem.Snmpv3AuthenticationTypes.Sha384 => new SHA384AuthenticationProvider(new OctetString(secret)),
                SnmpV3ConnectionConfigItem.Snmpv3AuthenticationTypes.Sha512 => new SHA512AuthenticationProvider(new OctetString(secret)),

                _ => throw new NotSupportedException("Unknown Snmpv3AuthenticationType value") 
                
            };

        /// <summary>
        /// Converts the Snmpv3 privacy type to an instance of a privacy provider
        /// interface
        /// </summary>
        /// <param name="source">An instance of the <see cref="SnmpV3ConnectionConfigItem.Snmpv3PrivacyTypes"/> enum</param>
        /// <param name="authenticationProvider">The authentication provider used by the privacy provider</param>
        /// <param name="secret">The snmp privacy secret (password)</param>
        /// <param name="engineId">An optional engine id to assign to the privacy provider</param>
        /// <returns>A privacy provider interface</returns>
        /// <exception cref="NotSupportedException">If <paramref name="source"/> is not a valid enum member</exception>
        internal static IPrivacyProvider? ToPrivacyProvider(this SnmpV3ConnectionConfigItem.Snmpv3PrivacyTypes source, IAuthenticationProvider? authenticationProvider, string secret, string? engineId = default)
        {
            // Each privacy provider wraps the authentication provider. For None the result is
            // null, and the supplied auth provider is ignored.
            var provider = source switch
            {
                SnmpV3ConnectionConfigItem.Snmpv3PrivacyTypes.None => (IPrivacyProvider?)default,

                SnmpV3ConnectionConfigItem.Snmpv3PrivacyTypes.Aes => new AESPrivacyProvider(new OctetString(secret), authenticationProvider),
                SnmpV3ConnectionConfigItem.Snmpv3PrivacyTypes.Aes192 => new AES192PrivacyProvider(new OctetString(secret), authenticationProvider),
                SnmpV3ConnectionConfigItem.Snmpv3PrivacyTypes.Aes256 => new AES256PrivacyProvider(new OctetString(secret), authenticationProvider),

                SnmpV3ConnectionConfigItem.Snmpv3PrivacyTypes.Des => new DESPrivacyProvider(new OctetString(secret), authenticationProvider),
                
                SnmpV3ConnectionConfigItem.Snmpv3PrivacyTypes.TripleDes => new TripleDESPrivacyProvider(new OctetString(secret), authenticationProvider),


                _ => throw new NotSupportedException("Unknown Snmpv3PrivacyType value")

            };

            // Without an engine id the provider keeps its default engine id list.
            if (string.IsNullOrWhiteSpace(engineId))
                return provider;

            // AES, AES192 and AES256 all derive from AESPrivacyProviderBase, so one check covers
            // all three.
            if (provider is AESPrivacyProviderBase aesProvider)
            {
                aesProvider.EngineIds = new List<OctetString>() { new OctetString(engineId) };
            }
            // DES and TripleDES share no base with AES, so each needs its own check to receive the
            // engine id.
            if (provider is DESPrivacyProvider desProvider)
            {
                desProvider.EngineIds = new List<OctetString>() { new OctetString(engineId) };
            }
            if (provider is TripleDESPrivacyProvider tdProvider)
            {
                tdProvider.EngineIds = new List<OctetString>() { new OctetString(engineId) };
            }

            return provider;
        }
    }
}
