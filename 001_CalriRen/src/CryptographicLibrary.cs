/*
 * Provides static helpers for MD5 hex digests, hex and Base64 text encoding, and AES encryption
 * and decryption, plus encrypt-then-Base64 and Base64-then-decrypt pipelines. The span overloads
 * copy the key to an array and forward to the array overloads. Those overloads null-check, fit the
 * key through PadKey and configure a fresh Aes instance from an AESAttribute. Null input gives
 * null from the AES and Base64-decode paths, while encoding null or empty bytes gives an empty
 * string.
 */
using System.Security.Cryptography;
using System.Text;

namespace CalriRen;

public class CryptographicLibrary
{
    /// <summary>
    /// Holds per-call AES settings: the block size is given in bytes and converted to bits when
    /// applied, and the IV is used only outside ECB mode.
    /// </summary>
    public class AESAttribute
    {
        /// <summary>
        /// Returns a new instance on every access, so changing Default's properties never affects
        /// later calls.
        /// </summary>
        public static AESAttribute Default => new();

        public int BlockSize { get; set; } = 16;

        /// <summary>
        /// With zero padding, decryption does not strip the zero bytes added during encryption, so
        /// decrypted output can end in trailing zeros.
        /// </summary>
        public PaddingMode Padding { get; set; } = PaddingMode.Zeros;

        public byte[]? IV { get; set; }
    }

    public static string MD5(byte[]? data)
    {
        if (data == null)
        {
            return string.Empty;
        }

        using MD5 md5 = System.Security.Cryptography.MD5.Create();
        byte[] hash = md5.ComputeHash(data);
        // Each hash byte becomes two lowercase hex digits, so the 16-byte MD5 digest gives a
        // 32-character string.
        StringBuilder stringBuilder = new StringBuilder(hash.Length * 2);
        foreach (byte b in hash)
        {
            stringBuilder.Append(b.ToString("x2"));
        }

        return stringBuilder.ToString();
    }

    public static string MD5(string? text)
    {
        ArgumentNullException.ThrowIfNull(text);

        // Hashes the UTF-16 little-endian bytes of the text, so the digest differs from one taken
        // over the UTF-8 bytes of the same string.
        byte[] bytes = Encoding.Unicode.GetBytes(text);
        return MD5(bytes);
    }

    public static string MD5(ReadOnlySpan<byte> text)
    {
        byte[] bytes = text.ToArray();
        return MD5(bytes);
    }

    public static string? Base16_Encode(byte[]? data)
    {
        // Unlike Base16_Decode, empty input gives an empty string here rather than null.
        if (data == null || data.Length == 0)
        {
            return string.Empty;
        }

        // BitConverter produces uppercase pairs joined by dashes: for example, {0x0A, 0xFF}
        // becomes "0A-FF" and then "0AFF".
        return BitConverter.ToString(data).Replace("-", "");
    }

    public static byte[]? Base16_Decode(string? base16String)
    {
        if (string.IsNullOrEmpty(base16String))
        {
            return null;
        }
        if (base16String.Length % 2 != 0)
        {
            throw new ArgumentException("Hex string must have an even length.", "base16String");
        }

        byte[] bytes = new byte[base16String.Length / 2];
        for (int i = 0; i < bytes.Length; i++)
        {
            // Each two-character slice is parsed as one base-16 byte, and a non-hex pair makes
            // Convert.ToByte throw FormatException.
            bytes[i] = Convert.ToByte(base16String.Substring(i * 2, 2), 16);
        }

        return bytes;
    }

    public static string? Base64_Encode(byte[]? data)
    {
        if (data == null || data.Length == 0)
        {
            return string.Empty;
        }

        return Convert.ToBase64String(data);
    }

    public static byte[]? Base64_Decode(string? base64String)
    {
        if (string.IsNullOrEmpty(base64String))
        {
            return null;
        }

        // Malformed Base64 makes Convert throw FormatException; only null or empty text returns
        // null.
        return Convert.FromBase64String(base64String);
    }

    public static byte[]? AES_Encrypt(byte[]? key, byte[]? data, CipherMode mode = CipherMode.ECB, AESAttribute? aesAttribute = null)
    {
        if (key == null || data == null)
        {
            return null;
        }

        // The key is zero-padded or cut to a length Aes accepts before it is assigned, since other
        // key sizes are rejected.
        key = PadKey(key);
        aesAttribute ??= AESAttribute.Default;
        using Aes aes = System.Security.Cryptography.Aes.Create();
        aes.Key = key;
        aes.Mode = mode;
        aes.Padding = aesAttribute.Padding;
        // BlockSize is stored in bytes, so the default of 16 becomes the 128 bits that AES
        // requires.
        aes.BlockSize = aesAttribute.BlockSize * 8;
        // In a chaining mode with no IV supplied, the Aes instance keeps the IV it generated
        // itself, and the caller never receives it.
        if (mode != CipherMode.ECB && aesAttribute.IV != null)
        {
            aes.IV = aesAttribute.IV;
        }

        using ICryptoTransform cryptoTransform = aes.CreateEncryptor();
        // The whole input is transformed in one call; with zero padding the ciphertext length is
        // rounded up to a multiple of the block size.
        return cryptoTransform.TransformFinalBlock(data, 0, data.Length);
    }

    public static byte[]? AES_Encrypt(ReadOnlySpan<byte> key, byte[]? data, CipherMode mode = CipherMode.ECB, AESAttribute? aesAttribute = null)
    {
        if (data == null)
        {
            return null;
        }

        byte[] bytes = key.ToArray();
        return AES_Encrypt(bytes, data, mode, aesAttribute);
    }

    public static byte[]? AES_Decrypt(byte[]? key, byte[]? data, CipherMode mode = CipherMode.ECB, AESAttribute? aesAttribute = null)
    {
        if (key == null || data == null)
        {
            return null;
        }

        key = PadKey(key);
        aesAttribute ??= AESAttribute.Default;
        using Aes aes = System.Security.Cryptography.Aes.Create();
        aes.Key = key;
        aes.Mode = mode;
        aes.Padding = aesAttribute.Padding;
        aes.BlockSize = aesAttribute.BlockSize * 8;
        if (mode != CipherMode.ECB && aesAttribute.IV != null)
        {
            aes.IV = aesAttribute.IV;
        }

        using ICryptoTransform cryptoTransform = aes.CreateDecryptor();
        return cryptoTransform.TransformFinalBlock(data, 0, data.Length);
    }

    public static byte[]? AES_Decrypt(ReadOnlySpan<byte> key, byte[]? data, CipherMode mode = CipherMode.ECB, AESAttribute? aesAttribute = null)
    {
        if (data == null)
        {
            return null;
        }

        byte[] bytes = key.ToArray();
        return AES_Decrypt(bytes, data, mode, aesAttribute);
    }

    public static string? AES_Encrypt_Base64_Encode(byte[]? key, byte[]? data, CipherMode mode = CipherMode.ECB, AESAttribute? aesAttribute = null)
    {
        // A null key or data gives null here, which Base64_Encode turns into an empty string.
        byte[] encryptedData = AES_Encrypt(key, data, mode, aesAttribute);
        return Base64_Encode(encryptedData);
    }

    public static string? AES_Encrypt_Base64_Encode(ReadOnlySpan<byte> key, byte[]? data, CipherMode mode = CipherMode.ECB, AESAttribute? aesAttribute = null)
    {
        byte[] bytes = key.ToArray();
        return AES_Encrypt_Base64_Encode(bytes, data, mode, aesAttribute);
    }

    public static byte[]? Base64_Decode_AES_Decrypt(byte[]? key, string? base64String, CipherMode mode = CipherMode.ECB, AESAttribute? aesAttribute = null)
    {
        // Null or empty text decodes to null, so AES_Decrypt returns null without decrypting
        // anything.
        byte[] data = Base64_Decode(base64String);
        return AES_Decrypt(key, data, mode, aesAttribute);
    }

    public static byte[]? Base64_Decode_AES_Decrypt(ReadOnlySpan<byte> key, string? base64String, CipherMode mode = CipherMode.ECB, AESAttribute? aesAttribute = null)
    {
        byte[] bytes = key.ToArray();
        return Base64_Decode_AES_Decrypt(bytes, base64String, mode, aesAttribute);
    }

    /// <summary>
    /// Picks the smallest AES key size (16, 24 or 32 bytes) that holds the key and copies the key
    /// into a zero-filled array of that size. For example, a 20-byte key becomes 24 bytes ending in
    /// four zeros, and a 40-byte key keeps only its first 32 bytes.
    /// </summary>
    private static byte[] PadKey(byte[] key)
    {
        ArgumentNullException.ThrowIfNull(key);

        int size;
        if (key.Length <= 16)
        {
            size = 16;
        }
        else if (key.Length <= 24)
        {
            size = 24;
        }
        else if (key.Length <= 32)
        {
            size = 32;
        }
        else
        {
            size = 32;
        }

        byte[] paddedKey = new byte[size];
        Array.Copy(key, 0, paddedKey, 0, Math.Min(key.Length, size));
        return paddedKey;
    }
}
