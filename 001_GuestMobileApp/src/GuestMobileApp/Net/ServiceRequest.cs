/*
 * Describes one HTTP call through read-only properties: method, target URI, headers, body, a
 * deserializer, and the optional callbacks set through ServiceRequestBuilder. The query parameters
 * are URL-encoded and merged into the URI once, in the constructor, so the Uri property already
 * carries them. Service reads Method, Uri, Headers, Content and Deserialize when it sends the
 * request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using System.Net.Http;
using System.Threading.Tasks;
using System.Net;

namespace GuestMobileApp.Net
{
    public class ServiceRequest<T>
    {
        public string Method { get; }
        public Uri Uri { get; }
        public KeyValues Parameters { get; }
        public KeyValues Headers { get; }
        public ServiceContent Content { get; }
        public bool IsDefaultErrorHandlingEnabled { get; }
        public bool IsCancellable { get; }

        public Func<ServiceResponse<T>, Task> SuccessAsync { get; }
        public Func<ServiceResponse<T>, Task> FailureAsync { get; }
        public Func<ServiceResponse<T>, Task> ValidationFailureAsync { get; }
        public Func<ServiceResponse<T>, Task> AfterAsync { get; }

        public Action<ServiceResponse<T>> Success { get; }
        public Action<ServiceResponse<T>> Failure { get; }
        public Action<ServiceResponse<T>> After { get; }

        public Action<ServiceResponse<T>> SuccessOnMain { get; }
        public Action<ServiceResponse<T>> FailureOnMain { get; }
        public Action<ServiceResponse<T>> ValidationFailureOnMain { get; }
        public Action<ServiceResponse<T>> AfterOnMain { get; }

        /// <summary>
        /// Receives the request, the HTTP response (null if the send failed), the raw body and any
        /// send exception, and produces the typed data.
        /// </summary>
        public Func<ServiceRequest<T>, HttpResponseMessage, byte[], Exception, Task<T>> Deserialize { get; }

        public ServiceRequest(
            string method,
            string uri,
            Func<ServiceRequest<T>, HttpResponseMessage, byte[], Exception, Task<T>> deserialize,
            KeyValues parameters = null,
            KeyValues headers = null,
            ServiceContent content = null,
            bool isDefaultErrorHandlingEnabled = true,
            bool isCancellable = true,
            Action<ServiceResponse<T>> validationFailureOnMain = null,
            Action<ServiceResponse<T>> failureOnMain = null,
            Action<ServiceResponse<T>> successOnMain = null,
            Action<ServiceResponse<T>> afterOnMain = null,
            Action<ServiceResponse<T>> success = null,
            Action<ServiceResponse<T>> failure = null,
            Action<ServiceResponse<T>> after = null,
            Func<ServiceResponse<T>, Task> successAsync = null,
            Func<ServiceResponse<T>, Task> failureAsync = null,
            Func<ServiceResponse<T>, Task> validationFailureAsync = null,
            Func<ServiceResponse<T>, Task> afterAsync = null)
        {
            Method = method;
            Deserialize = deserialize;
            Parameters = parameters;
            Headers = headers;
            Content = content;
            IsDefaultErrorHandlingEnabled = isDefaultErrorHandlingEnabled;
            IsCancellable = isCancellable;

            ValidationFailureOnMain = validationFailureOnMain;
            FailureOnMain = failureOnMain;
            SuccessOnMain = successOnMain;
            AfterOnMain = afterOnMain;

            Success = success;
            Failure = failure;
            After = after;

            SuccessAsync = successAsync;
            FailureAsync = failureAsync;
            ValidationFailureAsync = validationFailureAsync;
            AfterAsync = afterAsync;

            // Runs after Parameters is assigned because Query reads it; called any earlier, the
            // URI would get none of the parameters.
            Uri = BuildUri(uri);
        }

        /// <summary>
        /// Builds "key=value" pairs with both parts URL-encoded, one pair per value, so a key with
        /// several values repeats. Example: {tag: ["a b", "c"]} gives "tag=a+b&amp;tag=c". A null
        /// value encodes to null and yields "key=". Returns an empty string when there are no
        /// parameters.
        /// </summary>
        string Query()
        {
            var pairs = new List<string>();
            if (Parameters != null && Parameters.Count > 0) {
                foreach (var key in Parameters.Keys) {
                    var urlEncodedKey = WebUtility.UrlEncode(key);
                    foreach (var value in Parameters[key]) {
                        var urlEncodedValue = WebUtility.UrlEncode(value);
                        var parameters = $"{urlEncodedKey}={urlEncodedValue}";
                        pairs.Add(parameters);
                    }
                }
                return string.Join("&", pairs);
            }

            return "";
        }

        Uri BuildUri(string uri)
        {
            var builder = new UriBuilder(uri);
            builder.Query = string.Join("&", new[] { builder.Query.TrimStart('?'), Query() }.Where(query => query.Length > 0));
            return builder.Uri;
        }
    }
}
