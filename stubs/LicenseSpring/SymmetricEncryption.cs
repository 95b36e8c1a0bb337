// Stand-in for the LicenseSpring licence service (not served here; it always refuses): decrypts the keys handed to its Configuration.
using System.Security.Cryptography;
using System.Text;

namespace LicenseSpring;

public static class SymmetricEncryption
{
    // cipherText is base64 of a 16-byte IV followed by AES-CBC cipher text; the AES key is the SHA-256 of key.
    // Text that is not such cipher text is returned unchanged.
    public static string DecryptString(string key, string cipherText)
    {
        var data = new byte[((cipherText ?? string.Empty).Length * 3) / 4];
        if (!Convert.TryFromBase64String(cipherText ?? string.Empty, data, out int length) || length <= 16 || (length - 16) % 16 != 0)
            return cipherText;
        try
        {
            using var aes = Aes.Create();
            aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(key ?? string.Empty));
            return Encoding.UTF8.GetString(aes.DecryptCbc(data.AsSpan(16, length - 16), data.AsSpan(0, 16)));
        }
        catch (CryptographicException)
        {
            return cipherText;
        }
    }
}
