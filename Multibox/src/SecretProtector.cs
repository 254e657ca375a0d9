/*
 * Protects secrets kept in the config (the licence token, proxy passwords) so that they are not
 * stored as plain text. Protect encrypts with AES-GCM under a random 256-bit key that is created
 * once and kept in a file under MultiboxPaths.AppDataRoot, so the text can be read back only by
 * this user on this machine. The result is Base64 of nonce, tag and cipher text.
 */
using System.Security.Cryptography;
using System.Text;

namespace Multibox;

public static class SecretProtector
{
    private const int KeySize = 32;
    private const int NonceSize = 12;
    private const int TagSize = 16;

    private static string KeyPath => Path.Combine(MultiboxPaths.AppDataRoot, "secret.key");

    public static string Protect(string plainText)
    {
        var plain = Encoding.UTF8.GetBytes(plainText);
        var blob = new byte[NonceSize + TagSize + plain.Length];
        var nonce = blob.AsSpan(0, NonceSize);
        RandomNumberGenerator.Fill(nonce);
        using var aes = new AesGcm(LoadOrCreateKey(), TagSize);
        aes.Encrypt(nonce, plain, blob.AsSpan(NonceSize + TagSize), blob.AsSpan(NonceSize, TagSize));
        return Convert.ToBase64String(blob);
    }

    /// <summary>
    /// Throws on text that was not protected here, or was damaged: FormatException for text that
    /// is not Base64, CryptographicException when it does not decrypt under this machine's key.
    /// </summary>
    public static string Unprotect(string protectedText)
    {
        var blob = Convert.FromBase64String(protectedText);
        if (blob.Length < NonceSize + TagSize)
            throw new CryptographicException("Protected text is too short.");

        var plain = new byte[blob.Length - NonceSize - TagSize];
        using var aes = new AesGcm(LoadOrCreateKey(), TagSize);
        aes.Decrypt(blob.AsSpan(0, NonceSize), blob.AsSpan(NonceSize + TagSize), blob.AsSpan(NonceSize, TagSize), plain);
        return Encoding.UTF8.GetString(plain);
    }

    private static byte[] LoadOrCreateKey()
    {
        var path = KeyPath;
        if (File.Exists(path))
            return File.ReadAllBytes(path);

        MultiboxPaths.EnsureDirectories();
        var key = RandomNumberGenerator.GetBytes(KeySize);
        File.WriteAllBytes(path, key);
        return key;
    }
}
