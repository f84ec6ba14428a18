/*
 * Turns a folder template into a backslash-joined path. Substitute first replaces the four
 * placeholders case-insensitively with the date, time, machine name and user name. Expand then
 * splits on both separators, cleans each segment and joins the non-empty ones. NeedsCleanup runs
 * the same steps and reports whether cleaning changed anything beyond separators.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace MelsaRa.AutoBackup.LibEngine.Configuration;

/// <summary>
/// Expands the placeholders of a backup-target folder text into a concrete path.
/// </summary>
public static class TargetFolderTemplate
{
	public const string PlaceholderDate = "{date}";
	public const string PlaceholderTime = "{time}";
	public const string PlaceholderComputer = "{computer}";
	public const string PlaceholderUser = "{user}";

	/// <summary>
	/// Placeholders accepted in a folder template.
	/// </summary>
	public static IReadOnlyList<string> Placeholders { get; } = new[]
	{
		PlaceholderDate, PlaceholderTime, PlaceholderComputer, PlaceholderUser,
	};

	/// <summary>
	/// Platform-specific list, read once; on Windows it includes characters such as ':', '*' and
	/// '?'.
	/// </summary>
	private static readonly char[] InvalidNameChars = Path.GetInvalidFileNameChars();

	/// <summary>
	/// Expands placeholders and sanitizes each path segment. Separators in the template are
	/// preserved (split across both / and \ so it is portable); invalid filesystem characters
	/// inside an expanded value are replaced with _.
	/// </summary>
	public static string Expand(string template, DateTime now)
	{
		if (string.IsNullOrWhiteSpace(template))
		{
			return string.Empty;
		}

		string substituted = Substitute(template, now);

		List<string> kept = [];
		foreach (string raw in substituted.Split(['\\', '/']))
		{
			string segment = SanitizeSegment(raw);

			// Empty segments from doubled or leading separators are dropped, so x//y/./z gives
			// x\y\z and \\server\share gives server\share.
			if (segment.Length == 0 || segment == "." || segment == "..")
			{
				continue;
			}

			kept.Add(segment);
		}

		return string.Join("\\", kept);
	}

	public static string Expand(string template)
	{
		// Uses local time.
		return Expand(template, DateTime.Now);
	}

	/// <summary>
	/// True when Expand(template, now) yields something different (after separator
	/// normalization) from the substituted template.
	/// </summary>
	public static bool NeedsCleanup(string template, DateTime now)
	{
		if (string.IsNullOrWhiteSpace(template))
		{
			return false;
		}

		// Example: a/b expands to a\b and matches, while a//b keeps the doubled separator in raw
		// and reports true.
		string raw = Substitute(template, now).Replace('/', '\\');
		string expanded = Expand(template, now);

		return !string.Equals(raw.Trim('\\'), expanded, StringComparison.Ordinal);
	}

	private static string Substitute(string template, DateTime now)
	{
		StringBuilder builder = new StringBuilder(template);

		// Culture-invariant digits: eight for the date and six for the time, so 14:05:09 gives
		// 140509.
		Replace(builder, PlaceholderDate, now.ToString("yyyyMMdd", CultureInfo.InvariantCulture));
		Replace(builder, PlaceholderTime, now.ToString("HHmmss", CultureInfo.InvariantCulture));
		Replace(builder, PlaceholderComputer, SafeMachineName());
		Replace(builder, PlaceholderUser, SafeUserName());

		return builder.ToString();
	}

	private static void Replace(StringBuilder builder, string placeholder, string value)
	{
		int startIndex = 0;

		while (startIndex < builder.Length)
		{
			int idx = IndexOf(builder, placeholder, startIndex);

			if (idx < 0)
			{
				break;
			}

			builder.Remove(idx, placeholder.Length);
			builder.Insert(idx, value);
			// Scanning resumes after the inserted value, so a value containing the placeholder
			// itself is not replaced again and the loop cannot run forever.
			startIndex = idx + value.Length;
		}
	}

	private static int IndexOf(StringBuilder builder, string value, int startIndex)
	{
		// When value is longer than the remaining text, the loop never runs and -1 is returned.
		for (int i = startIndex; i <= builder.Length - value.Length; i++)
		{
			bool match = true;

			for (int j = 0; j < value.Length; j++)
			{
				char a = char.ToUpperInvariant(builder[i + j]);
				char b = char.ToUpperInvariant(value[j]);

				if (a != b)
				{
					match = false;

					break;
				}
			}

			if (match)
			{
				return i;
			}
		}

		return -1;
	}

	private static string SanitizeSegment(string segment)
	{
		if (string.IsNullOrEmpty(segment))
		{
			return string.Empty;
		}

		StringBuilder builder = new StringBuilder(segment.Length);

		foreach (char ch in segment)
		{
			builder.Append(Array.IndexOf(InvalidNameChars, ch) >= 0 ? '_' : ch);
		}

		// Whitespace and trailing dots are removed, so '  data..  ' gives 'data'; a segment made
		// only of dots becomes empty and Expand drops it.
		return builder.ToString().Trim().TrimEnd('.').Trim();
	}

	private static string SafeMachineName()
	{
		try
		{
			// A failure yields an empty value, so {computer}/x expands to just x.
			return Environment.MachineName ?? string.Empty;
		}
		catch
		{
			return string.Empty;
		}
	}

	private static string SafeUserName()
	{
		try
		{
			return Environment.UserName ?? string.Empty;
		}
		catch
		{
			return string.Empty;
		}
	}
}
