using System.Security.Cryptography;
using System.Text;

namespace Lorlara.PowerAssist.CommonLib.Security;

/// <summary>
/// Encrypts the stored SNMP secrets with RSA (OAEP SHA-256) as Base64 text. The key pair is made
/// on first use and kept in a key file in the program's base directory, beside the configuration.
/// A null or empty secret is passed through as it is.
/// </summary>
public static class UpsRsa
{
    public const string KeyFileName = "powerassist.key.pem";

    private static readonly object KeyLock = new();
    private static RSA? _rsa;

    public static string KeyFilePath => Path.Combine(AppContext.BaseDirectory, KeyFileName);

    public static string? Encrypt(string? plainText)
    {
        if (string.IsNullOrEmpty(plainText))
        {
            return plainText;
        }
        return Convert.ToBase64String(Key.Encrypt(Encoding.UTF8.GetBytes(plainText), RSAEncryptionPadding.OaepSHA256));
    }

    public static string? Decrypt(string? cipherText)
    {
        if (string.IsNullOrEmpty(cipherText))
        {
            return cipherText;
        }
        return Encoding.UTF8.GetString(Key.Decrypt(Convert.FromBase64String(cipherText), RSAEncryptionPadding.OaepSHA256));
    }

    private static RSA Key
    {
        get
        {
            lock (KeyLock)
            {
                if (_rsa != null)
                {
                    return _rsa;
                }
                var rsa = RSA.Create(2048);
                if (File.Exists(KeyFilePath))
                {
                    rsa.ImportFromPem(File.ReadAllText(KeyFilePath));
                }
                else
                {
                    File.WriteAllText(KeyFilePath, rsa.ExportRSAPrivateKeyPem());
                    if (!OperatingSystem.IsWindows())
                    {
                        File.SetUnixFileMode(KeyFilePath, UnixFileMode.UserRead | UnixFileMode.UserWrite);
                    }
                }
                return _rsa = rsa;
            }
        }
    }
}
