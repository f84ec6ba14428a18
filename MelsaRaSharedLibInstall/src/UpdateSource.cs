namespace MelsaRa.Shared.Lib.Install;

/// <summary>
/// Thrown when an update source is not an allowed download location.
/// </summary>
public sealed class UntrustedUpdateSourceException : Exception
{
    public UntrustedUpdateSourceException(string source)
        : base($"The update source '{source}' is not an allowed download location.")
    {
        // Source holds the rejected text or "(none)"; it hides Exception.Source, which is
        // otherwise the throwing assembly.
        Source = source;
    }

    /// <summary>What was offered as a source - only for the log.</summary>
    public string Source
    {
        get;
    }
}

/// <summary>
/// Checks that update locations point to the allowed update servers.
///
/// No component may offer, check or download an update from a location whose domain is not
/// trusted, so every source is checked before it is used.
/// </summary>
public static class UpdateSource
{
    /// <summary>The domain all update locations come from, including its subdomains.</summary>
    public const string DefaultAllowedDomain = "vendor.example";

    /// <summary>
    /// Whether the given URL is allowed to be used as an update source.
    /// </summary>
    /// <param name="url">Can be null or empty; an invalid URL etc. will be rejected.</param>
    /// <param name="allowedDomain">
    /// Domain that is allowed and its subdomains (default: <see cref="DefaultAllowedDomain"/>)
    /// </param>
    public static bool IsAllowed(string? url, string? allowedDomain = null)
    {
        // Blank and relative URLs fail here, before the Uri overload runs.
        return !string.IsNullOrWhiteSpace(url) && Uri.TryCreate(url, UriKind.Absolute, out var uri) && IsAllowed(uri, allowedDomain);
    }

    /// <summary>
    /// Whether the absolute URI is an allowed update source.
    /// - Only HTTPS is accepted, the update channel has no plaintext form.
    /// - The host is the domain or one of its subdomains - a look-alike host does not match by
    ///    string suffix alone ("vendor.example.evil.test" is no download location).
    /// </summary>
    /// <param name="uri">Must be HTTPS and its host within <paramref name="allowedDomain"/>.</param>
    /// <param name="allowedDomain">
    /// Domain that is allowed and its subdomains (default: <see cref="DefaultAllowedDomain"/>)
    /// </param>
    public static bool IsAllowed(Uri? uri, string? allowedDomain = null)
    {
        if (uri is null)
        {
            return false;
        }

        // Any other scheme, including HTTP, is refused regardless of host.
        if (!string.Equals(uri.Scheme, Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        // Trimmed and lowercased so configuration casing and spaces do not matter.
        var domain = (string.IsNullOrWhiteSpace(allowedDomain) ? DefaultAllowedDomain : allowedDomain)
                 .Trim()
                 .ToLowerInvariant();

        var host = uri.Host.ToLowerInvariant();

        // The leading dot blocks look-alikes: "badvendor.example" neither equals nor ends with
        // ".vendor.example".
        return host.Equals(domain, StringComparison.Ordinal) ||
               host.EndsWith("." + domain, StringComparison.Ordinal);
    }

    /// <summary>Throws if the source is not an allowed update source - <b>before</b> any request is made.</summary>
    /// <exception cref="UntrustedUpdateSourceException">The source isn't trusted.</exception>
    public static void Validate(string? url, string? allowedDomain = null)
    {
        if (!IsAllowed(url, allowedDomain))
        {
            // Null is logged as "(none)" so the message always names what was offered.
            throw new UntrustedUpdateSourceException(url ?? "(none)");
        }
    }

    /// <summary>Throws if the source is not an allowed update source - <b>before</b> any request is made.</summary>
    /// <exception cref="UntrustedUpdateSourceException">The source isn't trusted.</exception>
    public static void Validate(Uri? uri, string? allowedDomain = null)
    {
        if (!IsAllowed(uri, allowedDomain))
        {
            throw new UntrustedUpdateSourceException(uri?.ToString() ?? "(none)");
        }
    }
}
