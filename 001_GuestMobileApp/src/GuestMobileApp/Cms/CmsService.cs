/*
 * Loads CMS content as JSON and keeps a disk copy of each response and of the images it
 * references. Each public Get method sends a GET with _format=json and uses its own deserializer.
 * A successful body is parsed, written to the content cache under the request URI, and then every
 * CmsImage property is downloaded into the image cache. A failure falls back to the cached copy or
 * to the caller's default, and the callbacks pick success or failure from the status code and from
 * whether data came back. IsCached and the public LoadCachedOrDefault rebuild the same URI to read
 * that cache without a network call.
 */
using GuestMobileApp.Model;
using GuestMobileApp.Net;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using GuestMobileApp.LocalSettings;

namespace GuestMobileApp.Cms
{
    public class CmsService : GuestMobileApp.Api.Client
    {
        /// <summary>
        /// Parsed content, keyed by the full request URI string including the _format parameter.
        /// </summary>
        private readonly IObjectDiskCache contentCache;
        /// <summary>
        /// Downloaded image bytes keyed by each image's Url, where PathForKey gives the local path
        /// stored in CmsImage.CachedImage.
        /// </summary>
        private readonly IDiskCache imageCache;

        public CmsService(Net.Service service, IObjectDiskCache contentCache, IDiskCache imageCache, string baseUrl) : base(service, baseUrl)
        {
            this.contentCache = contentCache;
            this.imageCache = imageCache;
        }

        /// <summary>
        /// Examines only obj's own properties, not nested objects: a property typed CmsImage, or an
        /// IEnumerable whose single type argument is CmsImage, such as List&lt;CmsImage&gt;. Every
        /// download starts before any is awaited, so the downloads overlap.
        /// </summary>
        private async Task FetchCmsImages(object obj)
        {
            var tasks = new List<Task>();
            // use reflection to find properties holding CmsImage values
            var props = obj.GetType().GetRuntimeProperties();

            foreach (var prop in props)
            {
                if (prop.PropertyType == typeof(CmsImage))
                {
                    var cmsImage = obj.GetType().GetRuntimeProperty(prop.Name).GetValue(obj) as CmsImage;
                    tasks.Add(FetchCmsImage(cmsImage, prop));
                }
                else if (typeof(IEnumerable).GetTypeInfo().IsAssignableFrom(prop.PropertyType.GetTypeInfo()) && prop.PropertyType.GenericTypeArguments.Count() == 1 && prop.PropertyType.GenericTypeArguments[0] == typeof(CmsImage))
                {
                    var cmsImages = prop.GetValue(obj) as IEnumerable;
                    foreach (var cmsImage in cmsImages)
                    {
                        tasks.Add(FetchCmsImage(cmsImage as CmsImage, prop));
                    }
                }
            }
            foreach (var t in tasks)
                await t;
        }

        /// <summary>
        /// Deserializer for GetContent. An exception or a non-success status returns the cached
        /// copy or defaultContent, and only a success status parses, caches and returns the fresh
        /// body.
        /// </summary>
        private async Task<T> Deserialize<T>(ServiceRequest<T> request, HttpResponseMessage response, byte[] rawData, Exception exception, T defaultContent)
        {
            var key = request.Uri.ToString();
            if (exception != null)
            {
                return await LoadCachedOrDefault(request, defaultContent);
            }

            if (response.IsSuccessStatusCode)
            {
                return await CacheResponseContent<T>(key, rawData);
            }

            return await LoadCachedOrDefault(request, defaultContent);
        }

        /// <summary>
        /// Deserializer for GetContentIfPublished, where a 403 or 404 means the content is
        /// unpublished. The cached copy and its images are removed, and the final
        /// LoadCachedOrDefault then finds nothing and returns defaultContent, writing it under the
        /// key when it is not default. Exceptions and other error statuses keep serving the cache.
        /// </summary>
        private async Task<T> DeserializeIfPublished<T>(ServiceRequest<T> request, HttpResponseMessage response, byte[] rawData, Exception exception, T defaultContent)
        {
            var key = request.Uri.ToString();
            if (exception != null)
            {
                return await LoadCachedOrDefault(request, defaultContent);
            }

            if (response != null && !response.IsSuccessStatusCode && response.StatusCode != HttpStatusCode.Forbidden && response.StatusCode != HttpStatusCode.NotFound)
            {
                return await LoadCachedOrDefault(request, defaultContent);
            }

            if (response != null && !response.IsSuccessStatusCode)
            {
                if (response.StatusCode == HttpStatusCode.Forbidden || response.StatusCode == HttpStatusCode.NotFound)
                {
                    await RemoveCachedContent<T>(key);
                }
            }

            if (response.IsSuccessStatusCode)
            {
                return await CacheResponseContent<T>(key, rawData);
            }

            return await LoadCachedOrDefault(request, defaultContent);
        }

        /// <summary>
        /// Deserializer for the no-fallback variant, which never reads or writes the content cache.
        /// Any missing or non-success response gives default(T), while a success still has its
        /// images fetched into the image cache.
        /// </summary>
        private async Task<T> DeserializeIfPublishedWithoutFallback<T>(ServiceRequest<T> request, HttpResponseMessage response, byte[] rawData, Exception exception)
        {
            if (response != null && response.IsSuccessStatusCode)
            {
                var json = Encoding.UTF8.GetString(rawData, 0, rawData.Length);
                var data = JsonConvert.DeserializeObject<T>(json);
                await FetchCmsImages(data);
                return data;
            }
            else
            {
                return default(T);
            }
        }

        /// <summary>
        /// The object is written to the content cache before its images are fetched.
        /// LoadCachedOrDefault fetches the images again whenever a cached object is read back.
        /// </summary>
        private async Task<T> CacheResponseContent<T>(string key, byte[] rawData)
        {
            var json = Encoding.UTF8.GetString(rawData, 0, rawData.Length);

            var data = JsonConvert.DeserializeObject<T>(json);

            await contentCache.WriteObject(key, data);

            await FetchCmsImages(data);

            return data;
        }

        /// <summary>
        /// Builds the request without sending it, only to get the URI that serves as the cache key,
        /// so the path has to match the one passed to the Get methods.
        /// </summary>
        public async Task<bool> IsCached(string path)
        {
            var request = service.Request("GET", BaseUrl + path)
                   .AddParam("_format", "json")
                   .Build();

            var key = request.Uri.ToString();

            return await contentCache.Contains(key);
        }

        public async Task<T> LoadCachedOrDefault<T>(string path, T defaultContent)
        {
            var request = service.RequestJson<T>("GET", BaseUrl + path)
                .AddParam("_format", "json")
                .Build();

            var key = request.Uri.ToString();

            return await LoadCachedOrDefault(request, defaultContent);
        }

        /// <summary>
        /// On a cache hit it returns the stored object with its images fetched, or defaultContent
        /// when the stored value is default. On a miss it writes a non-default defaultContent to
        /// the cache so later reads find it, then returns it, and a null default is returned
        /// without writing anything.
        /// </summary>
        private async Task<T> LoadCachedOrDefault<T>(ServiceRequest<T> request, T defaultContent)
        {
            var key = request.Uri.ToString();

            if (await contentCache.Contains(key))
            {
                var data = await contentCache.Read<T>(key);

                if (EqualityComparer<T>.Default.Equals(data, default(T)))
                {
                    return defaultContent;
                }

                await FetchCmsImages(data);

                return data;
            }
            else if (!EqualityComparer<T>.Default.Equals(defaultContent, default(T)))
            {
                await contentCache.WriteObject(key, defaultContent);
            }

            return defaultContent;
        }

        /// <summary>
        /// Removes every image the cached object references and then the object itself. When
        /// nothing is stored, or the stored value reads back as default, the content entry is left
        /// in place.
        /// </summary>
        private async Task RemoveCachedContent<T>(string key)
        {
            var data = await contentCache.Read<T>(key);

            if (EqualityComparer<T>.Default.Equals(data, default(T)))
            {
                return;
            }

            // use reflection to find properties holding CmsImage values
            var props = data.GetType().GetRuntimeProperties();

            foreach (var prop in props)
            {
                if (prop.PropertyType == typeof(CmsImage))
                {
                    var cmsImage = data.GetType().GetRuntimeProperty(prop.Name).GetValue(data) as CmsImage;
                    var imageKey = cmsImage?.Url;
                    if (cmsImage?.Url != null)
                    {
                        await imageCache.Remove(imageKey);
                    }
                }
                else if (typeof(IEnumerable).GetTypeInfo().IsAssignableFrom(prop.PropertyType.GetTypeInfo()) && prop.PropertyType.GenericTypeArguments.Count() == 1 && prop.PropertyType.GenericTypeArguments[0] == typeof(CmsImage))
                {
                    var cmsImages = prop.GetValue(data) as IEnumerable;
                    foreach (CmsImage cmsImage in cmsImages.Cast<CmsImage>())
                    {
                        await imageCache.Remove(cmsImage.Url);
                    }
                }
            }

            await contentCache.Remove(key);
        }

        /// <summary>
        /// Sets CachedImage for one image: first from an image cache hit, then from a fresh
        /// download, and last from the property's CmsImageDefault source, which is used only while
        /// CachedImage is still null. For example, an image made with the four-argument constructor
        /// has no Url and keeps the source it was given.
        /// </summary>
        private async Task FetchCmsImage(CmsImage cmsImage, PropertyInfo propertyInfo)
        {
            if (cmsImage == null || propertyInfo == null)
            {
                return;
            }

            var defaultImage = propertyInfo.GetCustomAttribute<CmsImageDefault>();
            var defaultImageSource = defaultImage?.Source;
            var key = cmsImage.Url;

            if (key != null)
            {
                if (await imageCache.Contains(key))
                {
                    cmsImage.CachedImage = imageCache.PathForKey(key);
                    return;
                }

                // This gets an empty failure callback, and a failed download falls through to the
                // default-source step below.
                var imageResponse = await service.Request("GET", key).FailureOnMain(r =>
                {
                }).ExecuteAsync();

                if (imageResponse.IsSuccess)
                {
                    await imageCache.Write(key, imageResponse.Data);
                    cmsImage.CachedImage = imageCache.PathForKey(key);
                    return;
                }
            }
            // A CachedImage set earlier survives a failed download, and a property without the
            // attribute leaves it null.
            if (cmsImage.CachedImage == null)
            {
                cmsImage.CachedImage = defaultImageSource;
            }
        }

        /// <summary>
        /// Failure path of GetContent: when the deserializer still produced data (a cached copy or
        /// defaultContent), the success callback receives it. Otherwise nothing runs, because
        /// GetContent takes no failure callback.
        /// </summary>
        private void HandleFailure<T>(ServiceResponse<T> response, Action<ServiceResponse<T>> success)
        {
            if (!EqualityComparer<T>.Default.Equals(response.Data, default(T)))
            {
                success?.Invoke(response);
            }
        }

        /// <summary>
        /// Cached GET for content that may be shown stale, since a failed request still reaches
        /// success when cached or default data exists.
        /// </summary>
        public async Task<ServiceResponse<T>> GetContent<T>(string path, T defaultContent = default(T), Action<ServiceResponse<T>> success = null, Action<ServiceResponse<T>> after = null)
        {
            return await service.RequestJson<T>("GET", BaseUrl + path)
                .SetParam("_format", "json")
                .Deserialize(async (request, response, data, exception) =>
                {
                    return await Deserialize(request, response, data, exception, defaultContent);
                })
                .SuccessOnMain(success)
                .FailureOnMain(response =>
                {
                    HandleFailure(response, success);
                })
                .AfterOnMain(after)
                .ExecuteAsync();
        }

        /// <summary>
        /// A 403 or 404 counts as success and carries whatever the deserializer returned for
        /// unpublished content. Any other failure counts as success only when the data is not
        /// default, and otherwise failure runs.
        /// </summary>
        private void HandleNotPublishedFailure<T>(ServiceResponse<T> response, Action<ServiceResponse<T>> success, Action<ServiceResponse<T>> failure)
        {
            var status = response.StatusCode;

            if (status.Equals(System.Net.HttpStatusCode.NotFound) || status.Equals(System.Net.HttpStatusCode.Forbidden))
            {
                // The content is not published or not found, call success with default data
                success?.Invoke(response);
            }
            else if (!EqualityComparer<T>.Default.Equals(response.Data, default(T)))
            {
                // There's cached data, call success with that data
                success?.Invoke(response);
            }
            else
            {
                failure?.Invoke(response);
            }
        }

        /// <summary>
        /// Like GetContent, except that a 403 or 404 clears the cached copy, so unpublished content
        /// is no longer served from the cache.
        /// </summary>
        public async Task<ServiceResponse<T>> GetContentIfPublished<T>(string path, T defaultContent = default(T), Action<ServiceResponse<T>> success = null, Action<ServiceResponse<T>> failure = null, Action<ServiceResponse<T>> after = null)
        {
            return await service.RequestJson<T>("GET", BaseUrl + path)
                .SetParam("_format", "json")
                .Deserialize(async (request, response, data, exception) =>
                {
                    return await DeserializeIfPublished(request, response, data, exception, defaultContent);
                })
                .SuccessOnMain(success)
                .FailureOnMain(response =>
                {
                    HandleNotPublishedFailure(response, success, failure);
                })
                .AfterOnMain(after)
                .ExecuteAsync();
        }

        /// <summary>
        /// Never touches the content cache, so a failed request leaves the data default: an
        /// unpublished page reaches success with default(T) and other errors reach failure.
        /// </summary>
        public async Task<ServiceResponse<T>> GetContentIfPublishedWithoutFallback<T>(string path, T defaultContent = default(T), Action<ServiceResponse<T>> success = null, Action<ServiceResponse<T>> failure = null, Action<ServiceResponse<T>> after = null)
        {
            return await service.RequestJson<T>("GET", BaseUrl + path)
                .SetParam("_format", "json")
                .Deserialize(async (request, response, data, exception) =>
                {
                    return await DeserializeIfPublishedWithoutFallback(request, response, data, exception);
                })
                .SuccessOnMain(success)
                .FailureOnMain(response =>
                {
                    HandleNotPublishedFailure(response, success, failure);
                })
                .AfterOnMain(after)
                .ExecuteAsync();
        }

        [Obsolete("Currently unused but left in place until the class can be completely removed.")]
        public async Task<ServiceResponse<List<T>>> GetListContent<T>(
            string path,
            Action<ServiceResponse<List<T>>> success = null,
            Action<ServiceResponse<List<T>>> failure = null,
            Action<ServiceResponse<List<T>>> after = null)
        {
            // Plain request with the service's standard deserialization and no content or image
            // caching.
            return await service.RequestJson<List<T>>("GET", BaseUrl + path)
                .SetParam("_format", "json")
                .SuccessOnMain(success)
                .FailureOnMain(failure)
                .AfterOnMain(after)
                .ExecuteAsync();
        }
    }
}
