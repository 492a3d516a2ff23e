using System;
using System.Globalization;
using System.Net;
using System.Text;

namespace BrisaTec.Util
{
    public static class HttpUtil
    {
        /// <summary>Appends key=value (escaped) to a URL's query, after '&amp;' unless it follows '?' or '&amp;'.</summary>
        public static void AppendUrlKeyValue(StringBuilder builder, string key, string value)
        {
            appendSeparator(builder);
            builder.Append(Uri.EscapeDataString(key)).Append('=').Append(Uri.EscapeDataString(value ?? ""));
        }

        /// <summary>Appends key=value to a form body (application/x-www-form-urlencoded).</summary>
        public static void AppendFormKeyValue(StringBuilder form, string key, string value)
        {
            appendSeparator(form);
            // WebUtility.UrlEncode writes a space as '+', as form bodies expect. EscapeDataString
            // above writes it as %20.
            form.Append(WebUtility.UrlEncode(key)).Append('=').Append(WebUtility.UrlEncode(value ?? ""));
        }

        private static void appendSeparator(StringBuilder builder)
        {
            // Example: with "u?" the result is "u?k=v", and with "u?a=1" it is "u?a=1&k=v". An
            // empty builder gets no separator.
            if (builder.Length > 0 && builder[builder.Length - 1] != '?' && builder[builder.Length - 1] != '&')
            {
                builder.Append('&');
            }
        }

        /// <summary>Joins a base URL and a path with exactly one '/'.</summary>
        public static string JoinPath(string urlBase, string path)
        {
            // Example: ("h/api/", "/v1") gives "h/api/v1". Two nulls give "/".
            return (urlBase ?? "").TrimEnd('/') + "/" + (path ?? "").TrimStart('/');
        }

        public static string PrefixWithHttpOrHttpsIfMissing(string url)
        {
            if (string.IsNullOrEmpty(url) || url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                return url;
            }
            return "https://" + url;
        }

        /// <summary>Reads a Last-Modified header (RFC 1123 date) as UTC.</summary>
        public static bool TryParseLastModified(string value, out DateTime lastModified)
        {
            // "r" is the RFC 1123 pattern. With these flags the result has Kind Utc.
            return DateTime.TryParseExact(value, "r", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out lastModified);
        }
    }
}
