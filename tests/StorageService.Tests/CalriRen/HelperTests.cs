/*
 * Checks the CalriRen helper routines against fixed expected values: byte counts written with a
 * unit, MD5 digests, Base16 and Base64 round trips, UTF-8 conversion, and an AES encrypt and
 * decrypt pair under its default settings.
 */
using System.Text;
using CalriRen;

namespace StorageService.Tests.CalriRen;

public class HelperTests
{
    [Fact]
    public void MakeByUnitString_picks_the_largest_unit_reached_and_rounds_the_rest()
    {
        // 1023 is below 1024, so no unit above Bytes is reached. 1536 / 1024 gives 1.5 KB, and
        // with isNaturalNum the fraction is dropped rather than rounded up.
        Assert.Equal("1023 Bytes", NCommon.MakeByUnitString(1023));
        Assert.Equal("1 KB", NCommon.MakeByUnitString(1024));
        Assert.Equal("1.5 KB", NCommon.MakeByUnitString(1536));
        Assert.Equal("1 KB", NCommon.MakeByUnitString(1536, isNaturalNum: true));
        Assert.Equal("1 MB", NCommon.MakeByUnitString(1L << 20));
        // (2 << 30) - 1000 is just under 2 GB but at least 1 GB, so GB is picked and 1.99999907
        // rounds to 2. 5 << 38 is 1.25 × 2^40, hence 1.25 TB.
        Assert.Equal("2 GB", NCommon.MakeByUnitString((2L << 30) - 1000));
        Assert.Equal("1.25 TB", NCommon.MakeByUnitString(5L << 38));
    }

    [Fact]
    public void Hashes_and_encodings_give_known_values_and_decode_back()
    {
        Assert.Equal("900150983cd24fb0d6963f7d28e17f72", CryptographicLibrary.MD5(Encoding.UTF8.GetBytes("abc")));
        // The string overload gives a different digest from the UTF-8 bytes of the same text, so
        // it hashes some other byte form of it.
        Assert.Equal("ce1473cf80c6b3fda8e3dfc006adc315", CryptographicLibrary.MD5("abc"));
        // Encoding writes upper-case hex, while decoding also accepts lower case.
        Assert.Equal("0AFF", CryptographicLibrary.Base16_Encode([0x0A, 0xFF]));
        Assert.Equal([0x0A, 0xFF], CryptographicLibrary.Base16_Decode("0aff"));
        Assert.Equal("Cv8=", CryptographicLibrary.Base64_Encode([0x0A, 0xFF]));
        Assert.Equal([0x0A, 0xFF], CryptographicLibrary.Base64_Decode("Cv8="));
        Assert.Equal([0xC3, 0xA9], GeneralLibrary.StringToU8String("é").ToArray());
    }

    [Fact]
    public void Aes_with_its_defaults_is_ecb_with_zero_padding_and_decrypts_back_to_the_text()
    {
        // The key is zero-filled to 16 bytes and the UTF-16 text to one block.
        var key = GeneralLibrary.StringToU8String("key");
        var cipher = CryptographicLibrary.AES_Encrypt_Base64_Encode(key, Encoding.Unicode.GetBytes("secret"));
        Assert.Equal("2fA1OmBhk3wurKOKz/hA/g==", cipher);

        var plain = CryptographicLibrary.Base64_Decode_AES_Decrypt(key, cipher);
        // "secret" is 12 UTF-16 bytes, padded to one 16-byte block. The decrypted array keeps that
        // whole block, and the text comparison expects the padding not to appear in the string.
        Assert.Equal(16, plain!.Length);
        Assert.Equal("secret", GeneralLibrary.UnicodeBytesToString(plain));
    }
}
