using System.Collections.Generic;
using System.Net;

using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Messaging;

using Lorlara.PowerAssist.CommonLib.Security;
using Lorlara.PowerAssist.Configuration.Data;
using Lorlara.PowerAssist.SnmpProcessor.Extensions;

namespace Lorlara.PowerAssist.SnmpProcessor
{
    public partial class UpsSnmpProcessor
    {
        /// <summary>
        /// One SNMP v3 GET with the item's user, authentication and privacy. Stored secrets are
        /// encrypted, so <paramref name="decrypt"/> is true for them; discovery passes plain ones.
        /// </summary>
        private IList<Variable> GetSnmpDataV3(string host, SnmpUpsConfigItem item, IList<Variable> variables, int timeoutMs, bool decrypt)
        {
            string Secret(string? value) => (decrypt ? UpsRsa.Decrypt(value) : value) ?? string.Empty;

            var v3 = item.V3Connection;
            var authentication = v3.AuthenticationType.ToAuthenticationProvider(Secret(v3.AuthenticationSecret));
            var privacy = v3.PrivacyType.ToPrivacyProvider(authentication, Secret(v3.PrivacySecret));

            return Messenger.GetV3(new IPEndPoint(IPAddress.Parse(host), item.Port), new OctetString(Secret(v3.UserName)),
                authentication, privacy, variables, timeoutMs);
        }
    }
}
