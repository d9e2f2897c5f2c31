/*
 * Holds everything known after one request: the request itself, the original HTTP response, the
 * raw body, the deserialized data, the parsed error models and any caught exception. Derived flags
 * classify the outcome from those fields. IsFailure and IsSuccess are exact opposites, and
 * ServiceException takes no part in either, since a failing status alone already makes IsFailure
 * true. WithData returns a copy carrying different data and leaves the original untouched.
 */
using System;
using System.Net;
using Newtonsoft.Json;
using System.Net.Http;
using System.Threading.Tasks;

namespace GuestMobileApp.Net
{
    public class ServiceResponse<T>
    {

        public Service Service { get; }
        public ServiceRequest<T> Request { get; }
        public HttpResponseMessage OriginalResponse { get; }
        public byte[] RawData { get; }

        /// <summary>
        /// Settable only inside this class, so that WithData's object initializer can replace it on
        /// a new copy.
        /// </summary>
        T data;
        public T Data { get { return data; } private set { data = value; } }
        public ValidationErrors ValidationErrors { get; }
        public ApiExceptionMessage ApiException { get; }
        public ServiceException ServiceException { get; }
        public Exception Exception { get; }

        // Original HttpResponse exists
        public bool HasResponse { get { return OriginalResponse != null; } }
        // HttpResponse Contents exists as raw byte data, regardless of encoding type or success of the request
        public bool HasRawData { get { return RawData != null;  } }
        /// <summary>
        /// A non-null ValidationErrors that has no entries does not count as a failure.
        /// </summary>
        public bool HasValidationErrors { get { return ValidationErrors != null && ValidationErrors.HasErrors(); } }
        public bool HasApiException { get { return ApiException != null; } }
        public bool HasException { get { return Exception != null; } }
        // We have some failure condition to report
        public bool IsFailure { get { return HasException || HasApiException || HasValidationErrors || !IsSuccessStatusCode; } }
        // We have no failure condition
        public bool IsSuccess { get { return !HasException && !HasApiException && !HasValidationErrors && IsSuccessStatusCode; } }
        // We have a HTTP Response in the 2xx range
        public bool IsSuccessStatusCode { get { return OriginalResponse != null && OriginalResponse.IsSuccessStatusCode; } }
        /// <summary>
        /// Null when no HTTP response was received.
        /// </summary>
        public HttpStatusCode? StatusCode { get { return OriginalResponse?.StatusCode; } }

        /// <summary>
        /// Taken from Service at construction and carried into copies, so DefaultErrorHandling uses
        /// the handler of the service that made the request.
        /// </summary>
        readonly IServiceResponseHandler serviceResponseHandler;

        public ServiceResponse (
            Service service,
            IServiceResponseHandler serviceResponseHandler,
            ServiceRequest<T> request,
            HttpResponseMessage originalResponse,
            byte[] rawData,
            T data,
            ValidationErrors validationErrors,
            ApiExceptionMessage apiException,
            ServiceException serviceException,
            Exception exception)
        {
            Service = service;
            this.serviceResponseHandler = serviceResponseHandler;
            Request = request;
            OriginalResponse = originalResponse;
            RawData = rawData;
            Data = data;
            ValidationErrors = validationErrors;
            ApiException = apiException;
            ServiceException = serviceException;
            Exception = exception;
        }

        /// <summary>
        /// Copies references only; the HTTP response, raw bytes and error objects are shared with
        /// the source.
        /// </summary>
        public ServiceResponse(ServiceResponse<T> serviceResponse)
        {
            Service = serviceResponse.Service;
            serviceResponseHandler = serviceResponse.serviceResponseHandler;
            Request = serviceResponse.Request;
            OriginalResponse = serviceResponse.OriginalResponse;
            RawData = serviceResponse.RawData;
            Data = serviceResponse.Data;
            ValidationErrors = serviceResponse.ValidationErrors;
            ApiException = serviceResponse.ApiException;
            ServiceException = serviceResponse.ServiceException;
            Exception = serviceResponse.Exception;
        }

        /// <summary>
        /// Returns a copy with the new data; the original response keeps its own.
        /// </summary>
        public ServiceResponse<T> WithData(T data)
        {
            return new ServiceResponse<T>(this)
            { 
                Data = data
            };
        }

        public Task<ServiceResponse<T>> DefaultErrorHandling()
        {
            return serviceResponseHandler.DefaultErrorHandling(this);
        }
    }
}
