using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Akavache;
using Flow.Maui.Managers;

namespace Flow.Maui.Api;

/// <summary>
/// Loads one endpoint's reply through a per-user cache: the cached reply is handed out first, then
/// the server's, whose isUpdated tells whether it differs from the cached one (null when that can't
/// be told: nothing cached, or T is no ComparableResponseModel). Request failures go to the error
/// callback and ResponseError; they are not thrown.
/// </summary>
public class ResponseCacher<T> where T : class
{
    public delegate void ResponseLoadedEventHandler(T response, bool? isUpdated);
    public delegate void ResponseErrorEventHandler(ApiClientException exception);

    public event ResponseLoadedEventHandler? ResponseLoaded;
    public event ResponseErrorEventHandler? ResponseError;

    private readonly UserManager userManager;
    private readonly string cacheKeySuffix;
    private readonly Func<Task<T>> loader;
    private Task invalidation = Task.CompletedTask;

    private string CacheKey => userManager.CurrentUser?.Id + "-" + cacheKeySuffix;

    public ResponseCacher(UserManager userManager, AppManager appManager, string cacheKeySuffix, Func<Task<T>> loader)
    {
        this.userManager = userManager;
        this.cacheKeySuffix = cacheKeySuffix;
        this.loader = loader;
    }

    public Task LoadResponse(ResponseLoadedEventHandler? loaded = null)
    {
        return LoadResponse(null, loaded);
    }

    public async Task LoadResponse(Action<T>? cached, ResponseLoadedEventHandler? loaded, ResponseErrorEventHandler? error = null)
    {
        var cachedResponse = await LoadCachedResponse();
        if (cachedResponse != null)
        {
            cached?.Invoke(cachedResponse);
        }

        T response;
        try
        {
            response = await loader();
        }
        catch (ApiClientException exception)
        {
            error?.Invoke(exception);
            ResponseError?.Invoke(exception);
            return;
        }

        await Store(response);
        bool? isUpdated = cachedResponse is ComparableResponseModel ? !cachedResponse.Equals(response) : null;
        loaded?.Invoke(response, isUpdated);
        ResponseLoaded?.Invoke(response, isUpdated);
    }

    /// <summary>
    /// Null when nothing is cached for the current user.
    /// </summary>
    public async Task<T?> LoadCachedResponse()
    {
        await invalidation;
        try
        {
            return await BlobCache.LocalMachine.GetObject<T>(CacheKey);
        }
        catch (KeyNotFoundException)
        {
            return null;
        }
    }

    public void InvalidateCache()
    {
        invalidation = Store(null);
    }

    private async Task Store(T? response)
    {
        await BlobCache.LocalMachine.InsertObject(CacheKey, response);
    }
}
