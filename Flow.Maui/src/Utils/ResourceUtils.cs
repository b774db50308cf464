namespace Flow.Maui.Utils;

public static class ResourceUtils
{
    /// <summary>A colour of the application's resources, merged dictionaries included.</summary>
    public static Color LoadColor(string resourceKey)
    {
        return (Color)Application.Current!.Resources[resourceKey];
    }

    /// <summary>The text of a file packaged with the app (Resources/Raw).</summary>
    public static async Task<string> LoadString(string fileName)
    {
        using Stream stream = await FileSystem.OpenAppPackageFileAsync(fileName);
        using StreamReader reader = new StreamReader(stream);
        return await reader.ReadToEndAsync();
    }
}
