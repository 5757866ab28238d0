// Stand-in for the Lextm.SharpSnmpLib package (not served here): SNMP v3 authentication and
// privacy settings, handed to net-snmp as its protocol names and pass phrases.
namespace Lextm.SharpSnmpLib.Security;

public interface IAuthenticationProvider
{
    string ProtocolName { get; }
    OctetString Phrase { get; }
}

public interface IPrivacyProvider
{
    string ProtocolName { get; }
    OctetString Phrase { get; }
    IAuthenticationProvider? AuthenticationProvider { get; }
}

/// <summary>
/// These providers only carry a protocol name and pass phrase for snmpget, while the library's
/// providers derive keys, compute digests and encrypt.
/// </summary>
public abstract class AuthenticationProviderBase : IAuthenticationProvider
{
    protected AuthenticationProviderBase(string protocolName, OctetString phrase)
    {
        ProtocolName = protocolName;
        Phrase = phrase;
    }

    public string ProtocolName { get; }
    public OctetString Phrase { get; }
}

public sealed class MD5AuthenticationProvider(OctetString phrase) : AuthenticationProviderBase("MD5", phrase);
public sealed class SHA1AuthenticationProvider(OctetString phrase) : AuthenticationProviderBase("SHA", phrase);
public sealed class SHA256AuthenticationProvider(OctetString phrase) : AuthenticationProviderBase("SHA-256", phrase);
public sealed class SHA384AuthenticationProvider(OctetString phrase) : AuthenticationProviderBase("SHA-384", phrase);
public sealed class SHA512AuthenticationProvider(OctetString phrase) : AuthenticationProviderBase("SHA-512", phrase);

public abstract class PrivacyProviderBase : IPrivacyProvider
{
    protected PrivacyProviderBase(string protocolName, OctetString phrase, IAuthenticationProvider? auth)
    {
        ProtocolName = protocolName;
        Phrase = phrase;
        AuthenticationProvider = auth;
    }

    public string ProtocolName { get; }
    public OctetString Phrase { get; }
    public IAuthenticationProvider? AuthenticationProvider { get; }
    public IList<OctetString>? EngineIds { get; set; }
}

public abstract class AESPrivacyProviderBase(string protocolName, OctetString phrase, IAuthenticationProvider? auth)
    : PrivacyProviderBase(protocolName, phrase, auth);

public sealed class AESPrivacyProvider(OctetString phrase, IAuthenticationProvider? auth) : AESPrivacyProviderBase("AES", phrase, auth);
public sealed class AES192PrivacyProvider(OctetString phrase, IAuthenticationProvider? auth) : AESPrivacyProviderBase("AES-192", phrase, auth);
public sealed class AES256PrivacyProvider(OctetString phrase, IAuthenticationProvider? auth) : AESPrivacyProviderBase("AES-256", phrase, auth);
public sealed class DESPrivacyProvider(OctetString phrase, IAuthenticationProvider? auth) : PrivacyProviderBase("DES", phrase, auth);

/// <summary>
/// net-snmp has no Triple-DES; a request with it fails.
/// </summary>
public sealed class TripleDESPrivacyProvider(OctetString phrase, IAuthenticationProvider? auth) : PrivacyProviderBase("3DES", phrase, auth);
