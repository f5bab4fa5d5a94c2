/*
 * Reduces a service address to its scheme and authority, or returns the default base address when
 * the input is blank or not an absolute URI.
 */
namespace PrineTec.Auth;

public static class AuthEndpointResolver
{
    public const string DefaultBaseUrl = "https://ai.vendor.example";

    public static string Resolve(string url, string fallbackUrl) =>
        Resolve(string.IsNullOrWhiteSpace(url) ? fallbackUrl : url);

    public static string Resolve(string url)
    {
        if (string.IsNullOrWhiteSpace(url))
        {
            return DefaultBaseUrl;
        }

        if (!Uri.TryCreate(url.Trim(), UriKind.Absolute, out var uri))
        {
            return DefaultBaseUrl;
        }

        // Path, query and fragment are dropped, and any trailing slash is trimmed.
        return (uri.Scheme + Uri.SchemeDelimiter + uri.Authority).TrimEnd('/');
    }
}
