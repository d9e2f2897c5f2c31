/*
 * Sends HTTP requests described by ServiceRequest objects over one HttpClient and wraps each
 * outcome in a ServiceResponse. Request and RequestJson format the URI and return a builder whose
 * deserializer either passes the raw bytes through or parses JSON. The builder calls back into
 * ExecuteAsync, Execute or ExecuteRequestOnly. ExecuteRequestOnly sends the request, reads the
 * body, parses error bodies and runs the request's deserializer, storing failures instead of
 * throwing them. ExecuteAsync then passes that result through the response handler. Default
 * headers given at construction go onto every request ahead of the request's own headers.
 */
using System;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace GuestMobileApp.Net
{
    public class Service
    {
        /// <summary>
        /// Shared by every request sent through this instance.
        /// </summary>
        private readonly HttpClient client;
        /// <summary>
        /// Optional; when null, only the per-request headers are sent.
        /// </summary>
        private readonly KeyValues defaultHeaders;
        private readonly IServiceResponseHandler serviceResponseHandler;

        public Service(HttpClient httpClient, IServiceResponseHandler serviceResponseHandler, KeyValues defaultHeaders = null)
        {
            client = httpClient;
            this.serviceResponseHandler = serviceResponseHandler;
            this.defaultHeaders = defaultHeaders;
        }

        /// <summary>
        /// Raw-bytes variant: the deserializer returns the body bytes unchanged, and these are null
        /// when the send failed before a body was read.
        /// </summary>
        public ServiceRequestBuilder<byte[]> Request(string method, string uri, params object[] args)
        {
            var formattedUri = FormatUri(uri, args);
            return new ServiceRequestBuilder<byte[]>(this, serviceResponseHandler, method, formattedUri, 
                (request, response, rawData, exception) =>
            {
                return Task.Run(() => rawData);
            });
        }

        /// <summary>
        /// Decodes a UTF-8 JSON body into T on a 2xx response. A prior exception or a non-2xx
        /// status yields default(T) instead of throwing. Malformed JSON does throw from
        /// DeserializeObject, and ExecuteRequestOnly catches that and records it as the response's
        /// exception.
        /// </summary>
        public static Task<T> DeserializeJson<T>(ServiceRequest<T> request, HttpResponseMessage response, byte[] rawData, Exception exception)
        {
            if (exception != null)
            {
                return Task.FromResult<T>(default(T));
            }

            if (response.IsSuccessStatusCode && exception == null)
            {
                return Task.FromResult<T>(JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(rawData, 0, rawData.Length)));
            }
            else
            {
                return Task.FromResult<T>(default(T));
            }
        }

        public ServiceRequestBuilder<T> RequestJson<T>(string method, string uri, params object[] args)
        {
            var formattedUri = FormatUri(uri, args);
            return new ServiceRequestBuilder<T>(this, serviceResponseHandler, method, formattedUri, DeserializeJson<T>);
        }

        string FormatUri(string uri, params object[] args)
        {
            string uriString = "";
            if (args == null || args.Length == 0)
            {
                uriString = uri;
            }
            else
            {
                uriString = string.Format(uri, args);
            }

            var formatUri = new Uri(uriString);

            if (formatUri.Host == string.Empty && !formatUri.IsAbsoluteUri)
                throw new ArgumentException("Cannot use a uri without a scheme and host unless a base uri has been configured.");

            return formatUri.ToString();
        }

        private void PrintResponse<T>(ServiceRequest<T> serviceRequest, HttpResponseMessage response, Exception e)
        {
            if (response != null)
            {
                var request = response.RequestMessage;
            }
        }

        /// <summary>
        /// Content-Type is skipped because HttpRequestHeaders.Add refuses content headers; only the
        /// request's content can carry that header. Values are appended, so a name present in both
        /// the default and the request headers ends up with both sets.
        /// </summary>
        void AddHeadersToRequest(HttpRequestMessage request, KeyValues headers)
        {
            if (headers != null)
            {
                foreach (var header in headers)
                {
                    if (header.Key != "Content-Type")
                    {
                        request.Headers.Add(header.Key, header.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Transport, HTTP-error and deserialization failures are stored in the returned
        /// ServiceResponse instead of being thrown. The response handler is not involved at this
        /// stage.
        /// </summary>
        public async Task<ServiceResponse<T>> ExecuteRequestOnly<T>(ServiceRequest<T> serviceRequest)
        {
            return await Task.Run(async () =>
            {
                HttpResponseMessage response = null;
                byte[] rawData = null;
                ApiExceptionMessage apiException = null;
                ValidationErrors validationErrors = null;
                ServiceException serviceException = null;
                Exception exception = null;

                var httpRequestMessage = new HttpRequestMessage()
                {
                    Method = new HttpMethod(serviceRequest.Method),
                    RequestUri = serviceRequest.Uri
                };

                // Defaults go first, so per-request values follow them under the same header name.
                AddHeadersToRequest(httpRequestMessage, defaultHeaders);
                AddHeadersToRequest(httpRequestMessage, serviceRequest.Headers);

                // Left without content when the request has none, for example a GET.
                httpRequestMessage.Content = serviceRequest.Content?.ToHttpContent();

                // This token is never signalled, so the send cannot be cancelled from here.
                var cancellationToken = new System.Threading.CancellationToken(false);
                T data = default(T);

                try
                {
                    response = await client.SendAsync(httpRequestMessage, cancellationToken);
                    rawData = await response.Content.ReadAsByteArrayAsync();

                    // Error bodies are decoded as UTF-8 and parsed into error models. A 400 body
                    // is parsed as both an API exception message and validation errors, and any
                    // other failing status as a service exception. TryDeserialize turns
                    // unparseable bodies into null.
                    if (!response.IsSuccessStatusCode)
                    {
                        var rawStringData = (rawData != null) ? Encoding.UTF8.GetString(rawData, 0, rawData.Length) : null;
                        if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)
                        {
                            apiException = TryDeserialize<ApiExceptionMessage>(rawStringData);
                            validationErrors = TryDeserialize<ValidationErrors>(rawStringData);
                        }
                        else
                        {
                            serviceException = TryDeserialize<ServiceException>(rawStringData);
                        }
                    }
                }
                catch (Exception e)
                {
                    // A send or read failure leaves response, rawData or both null, and the
                    // deserializer sees them together with this exception.
                    exception = e;
                }

                try
                {
                    // The deserializer runs even after a failed send, so it must cope with a null
                    // response and null rawData whenever exception is set.
                    data = await serviceRequest.Deserialize(serviceRequest, response, rawData, exception);
                } catch (Exception e)
                {
                    exception = e;
                    data = default(T);
                }

                return new ServiceResponse<T>(this, serviceResponseHandler, serviceRequest, response, rawData, data, validationErrors, apiException, serviceException, exception);
            });
        }

        // Wraps Task.Run around ExecuteAsync
        public Task<ServiceResponse<T>> Execute<T>(ServiceRequest<T> serviceRequest)
        {
            return Task.Run(async () =>
            {
                return await ExecuteAsync(serviceRequest);
            });
        }

        /// <summary>
        /// Sends the request, then returns whatever the response handler makes of the resulting
        /// ServiceResponse.
        /// </summary>
        public async Task<ServiceResponse<T>> ExecuteAsync<T>(ServiceRequest<T> serviceRequest)
        {
            var response = await ExecuteRequestOnly(serviceRequest);
            return await serviceResponseHandler.HandleResponse(response);
        }

        /// <summary>
        /// Empty input or any parse failure gives default(T), so error-body parsing cannot
        /// interrupt the response flow.
        /// </summary>
        T TryDeserialize<T>(string stringData)
        {
            if (string.IsNullOrEmpty(stringData))
            {
                return default(T);
            }

            try
            {
                return JsonConvert.DeserializeObject<T>(stringData);
            } catch (Exception)
            {
                return default(T);
            }
        }
    }
}
