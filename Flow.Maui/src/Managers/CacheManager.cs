/*
 * Names the Akavache blob cache before initializing it, and blocks the calling thread until the
 * cache has shut down.
 */
using Akavache;
using Flow.Maui.Api.V2;
using Flow.Maui.Models;
using Microsoft.Maui.Devices;

namespace Flow.Maui.Managers
{
    public static class CacheManager
    {
        public static void InitCache()
        {
            BlobCache.ApplicationName = "Flow";
            BlobCache.EnsureInitialized();
        }

        public static void FinalizeCache()
        {
            BlobCache.Shutdown().Wait();
        }
    }
}
