namespace Flow.Maui.SubPages.Support;

public static class DeepLinking
{
    /// <summary>The key=value pairs after the '?' (or of the whole text), split at '&amp;'; a key without '=' gets defaultValue.</summary>
    public static IEnumerable<(string key, string value)> ParseQueryParameters(string query, string defaultValue) =>
        query[(query.IndexOf('?') + 1)..].Split('&', StringSplitOptions.RemoveEmptyEntries)
            .Select(pair => pair.Split('=', 2))
            .Select(parts => (Uri.UnescapeDataString(parts[0]), parts.Length > 1 ? Uri.UnescapeDataString(parts[1]) : defaultValue));
}
