// Stand-in for the Akavache package (not served here): a key-value store kept in files, one file
// per key, values as JSON. The folder is BlobCache.Folder when the host sets it, else the folder
// named by the FLOW_DATA_DIR environment variable, else one under the user's local app data.
// The secure cache is a second folder beside the first; it is not encrypted here.
using System.Reactive;
using System.Reactive.Linq;
using System.Text;
using Newtonsoft.Json;

namespace Akavache;

public interface IBlobCache
{
    IObservable<Unit> Insert(string key, byte[] data);

    /// <summary>The stored bytes; fails with KeyNotFoundException when the key is absent.</summary>
    IObservable<byte[]> Get(string key);
}

public interface ISecureBlobCache : IBlobCache
{
}

public static class BlobCache
{
    static FileBlobCache? localMachine, secure;

    public static string ApplicationName { get; set; } = "Akavache";

    /// <summary>The folder that holds the caches; null: FLOW_DATA_DIR or local app data.</summary>
    public static string? Folder { get; set; }

    static string Root => Folder
        ?? Environment.GetEnvironmentVariable("FLOW_DATA_DIR")
        ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), ApplicationName);

    public static IBlobCache LocalMachine => localMachine ??= new FileBlobCache(Path.Combine(Root, "BlobCache", "LocalMachine"));

    public static ISecureBlobCache Secure => secure ??= new FileBlobCache(Path.Combine(Root, "BlobCache", "Secure"));

    public static void EnsureInitialized()
    {
        _ = LocalMachine;
        _ = Secure;
    }

    /// <summary>Writes finish before their observable completes, so nothing is left to flush; the
    /// caches are let go and opened anew on next use.</summary>
    public static Task Shutdown()
    {
        localMachine = secure = null;
        return Task.CompletedTask;
    }
}

public static class JsonSerializationMixin
{
    public static IObservable<Unit> InsertObject<T>(this IBlobCache blobCache, string key, T value) =>
        blobCache.Insert(key, Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value)));

    public static IObservable<T> GetObject<T>(this IBlobCache blobCache, string key) =>
        blobCache.Get(key).Select(data => JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(data))!);
}

sealed class FileBlobCache : ISecureBlobCache
{
    readonly string folder;
    readonly object gate = new();

    public FileBlobCache(string folder)
    {
        this.folder = folder;
        Directory.CreateDirectory(folder);
    }

    // Keys may hold any character, so the file name is the key's UTF-8 bytes in hex.
    string PathOf(string key) => Path.Combine(folder, Convert.ToHexString(Encoding.UTF8.GetBytes(key)));

    public IObservable<Unit> Insert(string key, byte[] data) => Observable.Start(() =>
    {
        lock (gate)
            File.WriteAllBytes(PathOf(key), data);
    });

    public IObservable<byte[]> Get(string key) => Observable.Start(() =>
    {
        lock (gate)
        {
            var path = PathOf(key);
            if (!File.Exists(path))
                throw new KeyNotFoundException($"The given key '{key}' was not present in the cache.");
            return File.ReadAllBytes(path);
        }
    });
}
