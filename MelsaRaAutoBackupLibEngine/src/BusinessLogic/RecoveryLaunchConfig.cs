using System;
using System.IO;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace MelsaRa.AutoBackup.LibEngine.BusinessLogic
{
	/// <summary>
	/// The small settings file that a recovery deployment carries and that recovery mode is driven by.
	/// </summary>
	/// <remarks>
	/// <para>
	/// A destination folder that holds this program also needs some way of saying so, and that cannot be
	/// inferred from the files: they may be encrypted, or hidden behind generated names.
	/// </para>
	/// <para>
	/// Deliberately tiny: an unexpected file is ignored and the folder is treated as a plain folder, which
	/// degrades safely, whereas a best-effort read degrades into a confident wrong answer.
	/// </para>
	/// </remarks>
	public sealed class RecoveryLaunchConfig
	{
		/// <summary>
		/// File name of the launch configuration inside a destination root.
		/// </summary>
		public const string FileName = "_dradenix-recovery.json";

		/// <summary>
		/// The newest format this version knows. Files of a newer format are rejected instead of guessed at.
		/// </summary>
		public const int CurrentFormat = 1;

		/// <summary>
		/// Whether the backup is encrypted, i.e. whether opening it needs a password or a recovery key.
		/// Never the key itself.
		/// </summary>
		public bool Encrypted {
			get;
			set;
		}

		/// <summary>
		/// Whether the backup keeps its files under generated names, hiding their real names.
		/// </summary>
		public bool ObfuscatedNames {
			get;
			set;
		}

		/// <summary>
		/// The moment the deployment was last written, in UTC.
		/// </summary>
		public DateTime CreatedUtc {
			get;
			set;
		}

		/// <summary>
		/// Path of the launch configuration inside a destination root.
		/// </summary>
		public static string PathInRoot(string destinationRoot)
		{
			// A null root yields the bare file name, which is relative to the working directory.
			return Path.Combine(destinationRoot ?? string.Empty, FileName);
		}

		/// <summary>
		/// The file as it is written.
		/// </summary>
		public string ToJson()
		{
			return JsonSerializer.Serialize(this, RecoveryJsonContext.Default.RecoveryLaunchConfig);
		}

		/// <summary>
		/// Reads the launch configuration of a destination root without ever throwing.
		/// </summary>
		/// <remarks>
		/// Returns <see langword="null"/> for an absent, unreadable, newer or otherwise unexpected file,
		/// because every one of those means "not a recognised recoverable backup".
		/// </remarks>
		public static RecoveryLaunchConfig TryLoad(string destinationRoot)
		{
			try {
				string path = PathInRoot(destinationRoot);
				if (!File.Exists(path)) {
					return null;
				}
				RecoveryLaunchConfig config = JsonSerializer.Deserialize(File.ReadAllText(path, Encoding.UTF8),
					RecoveryJsonContext.Default.RecoveryLaunchConfig);
				// A file holding the JSON literal null deserializes to null rather than throwing.
				if (config == null) {
					return null;
				}
				// Older formats are still accepted. A file without a Format field keeps the
				// initializer value and counts as current.
				if (config.Format > CurrentFormat) {
					return null;
				}
				// Case is ignored, so "Recover" passes as well.
				if (!string.Equals(config.Mode, "recover", StringComparison.OrdinalIgnoreCase)) {
					return null;
				}
				// A file without CreatedUtc deserializes to default(DateTime), so a missing
				// timestamp also rejects it.
				if (config.CreatedUtc == default(DateTime)) {
					return null;
				}
				return config;
			} catch {
				return null;
			}
		}

		/// <summary>
		/// Unlike TryLoad, this throws on failure and overwrites any existing file.
		/// </summary>
		public void Save(string destinationRoot)
		{
			Directory.CreateDirectory(destinationRoot);
			File.WriteAllText(PathInRoot(destinationRoot), ToJson(), Encoding.UTF8);
		}

		/// <summary>
		/// The same JSON as Save writes, but without the byte-order mark that File.WriteAllText
		/// adds for Encoding.UTF8.
		/// </summary>
		public byte[] ToBytes()
		{
			return Encoding.UTF8.GetBytes(ToJson());
		}

		public int Format {
			get;
			set;
		} = CurrentFormat;

		public string Mode {
			get;
			set;
		} = "recover";

		public string PairName {
			get;
			set;
		} = string.Empty;

		public string VaultId {
			get;
			set;
		} = string.Empty;

		public string ProductVersion {
			get;
			set;
		} = string.Empty;
	}
}
