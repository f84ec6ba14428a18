using System;
using System.Security.Cryptography;
using System.Text;
using MelsaRa.AutoBackup.LibEngine.Properties;

namespace MelsaRa.AutoBackup.LibEngine.BusinessLogic.Crypto;

// A machine-made key, printed instead of typed: 20 bytes from a CSPRNG, displayed as
// 32 base32 characters in groups of 4, decoded case-insensitively with the aliases
// 0 -> O, 1 -> I and 8 -> B. HKDF derives a 32-byte key from those same 20 bytes.
/// <summary>
/// The machine-made recovery key of an obfuscated backup: 20 random bytes, displayed as
/// 32 base32 characters in groups of 4.
/// </summary>
public static class RecoveryKey
{
    /// <summary>
    /// 20 bytes = 160 bits, which splits evenly into 32 five-bit symbols.
    /// </summary>
    public const int RawSize = 20;

    // Base32 alphabet (A-Z, 2-7).
    private const string Alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567";

    private const int GroupSize = 4;

    // A fresh random key, returned as its raw bytes and formatted for display.
    public static string Create(out byte[] raw)
    {
        raw = RandomNumberGenerator.GetBytes(RawSize);

        return Format(raw);
    }

    // Display form - grouped in 4s with dashes. Accepts 20 raw bytes only.
    public static string Format(byte[] raw)
    {
        if (raw == null || raw.Length != RawSize)
        {
            throw new ArgumentException(EngineText.RecoveryKeyLengthUnexpected(), nameof(raw));
        }

        string symbols = Encode(raw);
        // Capacity for 32 symbols plus a dash per group, 40. Only 7 dashes are written, since none
        // goes before the first group.
        StringBuilder grouped = new StringBuilder(symbols.Length + symbols.Length / GroupSize);

        for (int i = 0; i < symbols.Length; i++)
        {
            if (i > 0 && i % GroupSize == 0)
            {
                grouped.Append('-');
            }

            grouped.Append(symbols[i]);
        }

        return grouped.ToString();
    }

    // Parses what the user types: dashes, spaces and tabs are skipped, the rest is read
    // case-insensitively with the 0/1/8 aliases applied, exactly 32 symbols are enforced,
    // then decoded back to the 20 raw bytes. False on anything else.
    public static bool TryParse(string? text, out byte[] raw)
    {
        raw = Array.Empty<byte>();

        if (string.IsNullOrWhiteSpace(text))
        {
            return false;
        }

        // 20 * 8 / 5 = 32 symbols expected.
        StringBuilder symbols = new StringBuilder(RawSize * 8 / 5);

        foreach (char character in text)
        {
            if (character == '-' || character == ' ' || character == '\t')
            {
                continue;
            }

            char upper = char.ToUpperInvariant(character);

            // Aliases for characters misread in print - 0 reads as O, 1 as I, 8 as B.
            if (upper == '0')
            {
                upper = 'O';
            }
            else if (upper == '1')
            {
                upper = 'I';
            }
            else if (upper == '8')
            {
                upper = 'B';
            }
            else if (Alphabet.IndexOf(upper) < 0)
            {
                return false;
            }

            symbols.Append(upper);
        }

        // Symbols of any case or grouping are accepted, but the count must be exactly 32, so a key
        // with a symbol too many or too few fails.
        if (symbols.Length != RawSize * 8 / 5)
        {
            return false;
        }

        return TryDecode(symbols.ToString(), out raw);
    }

    // The 32-byte key derived from the raw key bytes with HKDF-SHA256.
    public static byte[] DeriveKek(byte[] raw)
    {
        if (raw == null || raw.Length != RawSize)
        {
            throw new ArgumentException(EngineText.RecoveryKeyLengthUnexpected(), nameof(raw));
        }

        // No salt; the info label fixes the purpose. One raw key always gives the same 32-byte
        // KEK.
        return HKDF.DeriveKey(HashAlgorithmName.SHA256, raw, 32, null, Encoding.UTF8.GetBytes("dradenix-recovery-kek"));
    }

    private static string Encode(byte[] data)
    {
        StringBuilder output = new StringBuilder((data.Length * 8 + 4) / 5);
        int buffer = 0;
        int bits = 0;

        foreach (byte b in data)
        {
            // At most 12 bits stay pending (7 left over plus 8 new). The buffer is never masked,
            // so older bits shift out past the int's width; only the low 5 bits are read each
            // time.
            buffer = (buffer << 8) | b;
            bits += 8;

            while (bits >= 5)
            {
                bits -= 5;
                output.Append(Alphabet[(buffer >> bits) & 31]);
            }
        }

        // 20 bytes = 160 bits = 32 symbols exactly - no partial group left over.
        if (bits > 0)
        {
            output.Append(Alphabet[(buffer << (5 - bits)) & 31]);
        }

        return output.ToString();
    }

    private static bool TryDecode(string text, out byte[] raw)
    {
        raw = Array.Empty<byte>();

        // 32 symbols * 5 / 8 = 20 bytes. Symbol counts whose bits do not fill whole bytes leave
        // spare bits, which are dropped.
        byte[] output = new byte[text.Length * 5 / 8];
        int buffer = 0;
        int bits = 0;
        int written = 0;

        foreach (char symbol in text)
        {
            int value = Alphabet.IndexOf(symbol);

            if (value < 0)
            {
                return false;
            }

            buffer = (buffer << 5) | value;
            bits += 5;

            if (bits >= 8)
            {
                bits -= 8;

                // Guards the output array if a symbol count's bits exceed its floor-sized buffer.
                if (written >= output.Length)
                {
                    return false;
                }

                output[written++] = (byte)((buffer >> bits) & 255);
            }
        }

        if (written != output.Length)
        {
            return false;
        }

        raw = output;

        return true;
    }
}
