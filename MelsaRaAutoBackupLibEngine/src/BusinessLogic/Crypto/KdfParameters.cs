using System;
using System.Security.Cryptography;
using System.Text;
using Konscious.Security.Cryptography;
using MelsaRa.AutoBackup.LibEngine.Properties;

namespace MelsaRa.AutoBackup.LibEngine.BusinessLogic.Crypto
{
    /// <summary>
    /// KDF parameters of the keyslot - exactly what the descriptor stores under
    /// <c>VaultDescriptor/keyslot/kdf</c>.
    /// </summary>
    public sealed class KdfParameters
    {
        /// <summary> Identifier of the KDF we use. </summary>
        public const string Argon2id = "argon2id";

        /// <summary> Security default. 128 MiB memory, 4 passes. </summary>
        public const int DefaultMemoryKiB       = 128 * 1024;
        /// <summary>
        /// 128 * 1024 KiB is 131072 KiB, which is 128 MiB.
        /// </summary>
        public const int DefaultIterations      = 4;
        public const int DefaultParallelism     = 4;

        /// <summary> Ceilings a container may ask for: 1 GiB memory, 32 passes, 16 lanes. </summary>
        public const int MaxMemoryKiB           = 1024 * 1024;
        public const int MaxIterations          = 32;
        public const int MaxParallelism         = 16;

        /// <summary>
        /// 16 random bytes encode to a 24-character Base64 string.
        /// </summary>
        public const int SaltSize = 16;

        /// <summary>The default KDF - Argon2id 128 MiB with a fresh random salt.</summary>
        public static KdfParameters CreateDefault()
            => new KdfParameters { Salt = Convert.ToBase64String(RandomNumberGenerator.GetBytes(SaltSize)) };

        /// <summary>Derives a 256-bit wrapping key (KEK) from the password.</summary>
        /// <param name="password">Password, used in UTF-8 encoding.</param>
        public byte[] DeriveKek(string password)
        {
            if (password is null) throw new ArgumentNullException(nameof(password));
            // Validate runs first, so values read from a container are checked before Argon2
            // allocates memory for them.
            Validate();

            // Validate only checks that the salt is non-empty. Malformed Base64 throws
            // FormatException here.
            byte[] salt     = Convert.FromBase64String(Salt);
            // The encoding is fixed so the same password always gives the same bytes and thus the
            // same KEK.
            byte[] pwBytes  = Encoding.UTF8.GetBytes(password);

            try
            {
                using var argon = new Argon2id(pwBytes)
                {
                    Salt                = salt,
                    MemorySize          = MemoryKiB,
                    Iterations          = Iterations,
                    DegreeOfParallelism = Parallelism,
                };
                // 32 bytes gives the 256-bit KEK.
                return argon.GetBytes(32);
            }
            finally
            {
                // The byte copy is wiped even when derivation throws. The password string itself
                // cannot be wiped.
                CryptographicOperations.ZeroMemory(pwBytes);
            }
        }

        /// <summary>Checks that the parameters lie in a defined range (protection against a manipulated container).</summary>
        public void Validate()
        {
            // The name is compared case-insensitively, so "Argon2ID" passes too.
            if (!string.Equals(Algo, Argon2id, StringComparison.OrdinalIgnoreCase))
                throw new NotSupportedException(EngineText.KdfUnknownAlgorithm(Algo));
            // Floors: without them a hostile or damaged container could nominate a memory size
            // or an iteration count low enough that an offline attack on it is cheap. The
            // defaults up here sit comfortably above all of them.
            if (MemoryKiB < 8192)
                throw new InvalidOperationException(EngineText.KdfMemoryTooLow());
            // At least one pass and one lane are required. The Argon2 instance is given the values
            // exactly as stored.
            if (Iterations < 1)
                throw new InvalidOperationException(EngineText.KdfIterationsTooLow());
            if (Parallelism < 1)
                throw new InvalidOperationException(EngineText.KdfParallelismTooLow());
            // Ceilings: without them a manipulated container could make Argon2 allocate memory or
            // run so long that opening the vault exhausts the machine.
            if (MemoryKiB > MaxMemoryKiB || Iterations > MaxIterations || Parallelism > MaxParallelism)
                throw new InvalidOperationException(EngineText.KdfTooHigh());
            // Only presence is checked here, not length or encoding.
            if (string.IsNullOrEmpty(Salt))
                throw new InvalidOperationException(EngineText.KdfSaltMissing());
        }

        /// <summary> Returns a value copy - the caller may change it without touching this instance. </summary>
        public KdfParameters Clone() => new KdfParameters
        {
            Algo        = Algo,
            MemoryKiB   = MemoryKiB,
            Iterations  = Iterations,
            Parallelism = Parallelism,
            Salt        = Salt,
        };

        /// <summary> KDF identifier - currently only Argon2id. </summary>
        public string Algo { get; set; } = Argon2id;

        /// <summary> Memory requirement in KiB. At least 8192 of them, at most <see cref="MaxMemoryKiB"/>. </summary>
        public int MemoryKiB { get; set; } = DefaultMemoryKiB;

        /// <summary> Number of passes over the memory block. </summary>
        public int Iterations { get; set; } = DefaultIterations;

        /// <summary> Degree of parallelism. Must match the one used for the KEK. </summary>
        public int Parallelism { get; set; } = DefaultParallelism;

        /// <summary> Salt as Base64. </summary>
        public string Salt { get; set; } = string.Empty;
    }
}
