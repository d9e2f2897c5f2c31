/*
 * Collects the parts of one HTTP call through chainable setters, turns them into a ServiceRequest,
 * and hands that request to the owning Service to send. Parameters and headers are kept as maps
 * from a name to a list of strings: Set methods replace a name's values and Add methods append to
 * them. Build checks the required parts and, on older Android devices, rewrites PATCH as POST.
 * Each Execute method calls Build again, so every execution produces a new request from the
 * builder's current state.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using Xamarin.Essentials;
using Newtonsoft.Json;
using System.Net.Http;
using System.Threading.Tasks;

namespace GuestMobileApp.Net
{
    public class ServiceRequestBuilder<T>
    {
        Service service;
        string method;
        string uri;
        /// <summary>
        /// Supplied by Service, either passing raw bytes through or parsing JSON; the Deserialize
        /// method replaces it.
        /// </summary>
        Func<ServiceRequest<T>, HttpResponseMessage, byte[], Exception, Task<T>> deserialize;
        /// <summary>
        /// The same map instances are passed into every ServiceRequest built from this builder.
        /// Later changes to them show up in that request's Headers and Parameters, but not in its
        /// URI, which is fixed in the request's constructor.
        /// </summary>
        KeyValues headers = new KeyValues();
        KeyValues parameters = new KeyValues();
        ServiceContent content;
        bool isDefaultErrorHandlingEnabled = true;
        bool isCancellable = true;

        Action<ServiceResponse<T>> validationFailureOnMain;
        Action<ServiceResponse<T>> failureOnMain;
        Action<ServiceResponse<T>> successOnMain;
        Action<ServiceResponse<T>> afterOnMain;

        Action<ServiceResponse<T>> success;
        Action<ServiceResponse<T>> failure;
        Action<ServiceResponse<T>> after;

        Func<ServiceResponse<T>, Task> successAsync;
        Func<ServiceResponse<T>, Task> failureAsync;
        Func<ServiceResponse<T>, Task> validationFailureAsync;
        Func<ServiceResponse<T>, Task> afterAsync;

        public ServiceRequestBuilder(Service service, IServiceResponseHandler responseHandler, string method,
            string uri,
            Func<ServiceRequest<T>, HttpResponseMessage, byte[], Exception, Task<T>> deserialize)
        {
            this.service = service;
            this.method = method;
            this.uri = uri;
            this.deserialize = deserialize;
        }

        public ServiceRequestBuilder<T> DisableDefaultErrorHandling()
        {
            isDefaultErrorHandlingEnabled = false;
            return this;
        }

        public ServiceRequestBuilder<T> Deserialize(Func<ServiceRequest<T>, HttpResponseMessage, byte[], Exception, Task<T>> deserialize)
        {
            this.deserialize = deserialize;
            return this;
        }

        public ServiceRequestBuilder<T> Content(string contentType, string content)
        {
            this.content = new ServiceContent(contentType, content);
            return this;
        }

        /// <summary>
        /// Serializes the object to JSON text before storing it. contentType is used exactly as
        /// given and is not inferred from the content.
        /// </summary>
        public ServiceRequestBuilder<T> Content(string contentType, Object content)
        {
            this.content = new ServiceContent(contentType, JsonConvert.SerializeObject(content));
            return this;
        }

        public ServiceRequestBuilder<T> Content(string contentType, byte[] content)
        {
            this.content = new ServiceContent(contentType, content);
            return this;
        }

        public ServiceRequestBuilder<T> IsCancellable(bool isCancellable)
        {
            this.isCancellable = isCancellable;
            return this;
        }

        public ServiceRequestBuilder<T> ValidationFailureOnMain(Action<ServiceResponse<T>> validationFailureOnMain)
        {
            this.validationFailureOnMain = validationFailureOnMain;
            return this;
        }

        public ServiceRequestBuilder<T> SuccessOnMain(Action<ServiceResponse<T>> successOnMain)
        {
            this.successOnMain = successOnMain;
            return this;
        }

        public ServiceRequestBuilder<T> FailureOnMain(Action<ServiceResponse<T>> failureOnMain)
        {
            this.failureOnMain = failureOnMain;
            return this;
        }

        public ServiceRequestBuilder<T> AfterOnMain(Action<ServiceResponse<T>> afterOnMain)
        {
            this.afterOnMain = afterOnMain;
            return this;
        }

        public ServiceRequestBuilder<T> Success(Action<ServiceResponse<T>> success)
        {
            this.success = success;
            return this;
        }

        public ServiceRequestBuilder<T> Failure(Action<ServiceResponse<T>> failure)
        {
            this.failure = failure;
            return this;
        }

        public ServiceRequestBuilder<T> After(Action<ServiceResponse<T>> after)
        {
            this.after = after;
            return this;
        }

        public ServiceRequestBuilder<T> SuccessAsync(Func<ServiceResponse<T>, Task> successAsync)
        {
            this.successAsync = successAsync;
            return this;
        }

        public ServiceRequestBuilder<T> FailureAsync(Func<ServiceResponse<T>, Task> failureAsync)
        {
            this.failureAsync = failureAsync;
            return this;
        }

        public ServiceRequestBuilder<T> ValidationFailureAsync(Func<ServiceResponse<T>, Task> validationFailureAsync)
        {
            this.validationFailureAsync = validationFailureAsync;
            return this;
        }

        public ServiceRequestBuilder<T> AfterAsync(Func<ServiceResponse<T>, Task> afterAsync)
        {
            this.afterAsync = afterAsync;
            return this;
        }

        /// <summary>
        /// Copies each entry of values over any existing entry of the same name. The value lists
        /// are shared with the caller, not copied.
        /// </summary>
        public ServiceRequestBuilder<T> SetParams(KeyValues values)
        {
            foreach (var param in values)
            {
                parameters[param.Key] = param.Value;
            }
            return this;
        }

        /// <summary>
        /// Replaces the values for name. An argument that is an IList is flattened one level, and
        /// everything else is converted with ToString, with nulls kept as null entries. Example:
        /// SetParam("id", 1, new[] { 2, 3 }) stores ["1", "2", "3"].
        /// </summary>
        public ServiceRequestBuilder<T> SetParam(string name, params Object[] values)
        {
            List<string> paramValues = new List<string>();
            foreach (var val in values) {
                IList l;
                if ((l = val as IList) != null)
                {
                    foreach (var v in l) {
                        paramValues.Add(v?.ToString());
                    }
                }
                else
                {
                    paramValues.Add(val?.ToString());
                }
            }
            parameters[name] = paramValues;

            return this;
        }

        /// <summary>
        /// Appends to an existing entry, flattening the same way as SetParam, or falls back to
        /// SetParam when the name is new.
        /// </summary>
        public ServiceRequestBuilder<T> AddParam(string name, params Object[] values)
        {
            if (parameters.ContainsKey(name))
            {
                List<string> paramValues = parameters[name];
                foreach (var val in values)
                {
                    IList l;
                    if ((l = val as IList) != null)
                    {
                        foreach (var v in l)
                        {
                            paramValues.Add(v?.ToString());
                        }
                    }
                    else
                    {
                        paramValues.Add(val?.ToString());
                    }
                }
            } else
            {
                SetParam(name, values);
            }
            return this;
        }

        /// <summary>
        /// Replaces the values for name with one string per element; nested lists are not flattened
        /// here.
        /// </summary>
        public ServiceRequestBuilder<T> SetParamValues(string name, IEnumerable values)
        {
            parameters[name] = (from obj in values.Cast<object>()
                                select obj.ToString()).ToList();
            return this;
        }

        /// <summary>
        /// Appends each element's string form when name already exists; otherwise it behaves like
        /// SetParamValues.
        /// </summary>
        public ServiceRequestBuilder<T> AddParamValues(string name, IEnumerable values)
        {
            if (parameters.ContainsKey(name))
            {
                foreach (var val in (from obj in values.Cast<object>()
                                     select obj.ToString()))
                {
                    parameters[name].Add(val);
                }
            }
            else
            {
                SetParamValues(name, values);
            }
            
            return this;
        }

        /// <summary>
        /// Replaces a header's values; arguments are converted with ToString and are not flattened.
        /// </summary>
        public ServiceRequestBuilder<T> SetHeader(string name, params object[] values)
        {
            List<string> headerValues = new List<string>();
            foreach (var val in values)
            {
                headerValues.Add(val?.ToString());
            }
            headers[name] = headerValues;
            return this;
        }

        /// <summary>
        /// Appends to an existing header, so calling it twice with the same value sends that value
        /// twice.
        /// </summary>
        public ServiceRequestBuilder<T> AddHeader(string name, params object[] values)
        {
            if (headers.ContainsKey(name))
            {
                List<string> headerValues = headers[name];
                foreach (var val in values)
                {
                    headerValues.Add(val?.ToString());
                }
            }
            else
            {
                this.SetHeader(name, values);
            }
            return this;
        }

        /// <summary>
        /// True when the device OS version is 4.4.4 or lower.
        /// </summary>
        bool IsApi19()
        {
            return DeviceInfo.Version.CompareTo(Version.Parse("4.4.4")) <= 0;
        }

        /// <summary>
        /// Method, URI and deserializer must all be set; a missing one raises ArgumentException.
        /// </summary>
        public ServiceRequest<T> Build()
        {
            if (method == null)
            {
                throw new ArgumentException("The request's method must not be null.");
            }
            if (uri == null)
            {
                throw new ArgumentException("The request's uri must not be null.");
            }
            if (deserialize == null)
            {
                throw new ArgumentException("The request's deserialize function must not be null.");
            }

            // On Android at or below that version, a PATCH is sent as a POST with a "_method"
            // parameter of "PATCH". This changes the builder's own method and parameters, so a
            // later Build already sees POST and does not add the parameter again.
            if (DeviceInfo.Platform == DevicePlatform.Android && IsApi19() && method.Equals("PATCH"))
            {
                method = "POST";
                parameters.Add("_method", "PATCH");
            }

            return new ServiceRequest<T>(
                method,
                uri,
                deserialize,
                parameters,
                headers,
                content,
                isDefaultErrorHandlingEnabled,
                isCancellable,
                validationFailureOnMain,
                failureOnMain,
                successOnMain,
                afterOnMain,
                success,
                failure,
                after,
                successAsync,
                failureAsync,
                validationFailureAsync,
                afterAsync);
        }

        /// <summary>
        /// Full path: build the request, send it, then run the response handler.
        /// </summary>
        public async Task<ServiceResponse<T>> ExecuteAsync()
        {
            return await service.ExecuteAsync(Build());
        }

        /// <summary>
        /// Same as ExecuteAsync, but started on the thread pool.
        /// </summary>
        public Task<ServiceResponse<T>> Execute()
        {
            return Task.Run(async () =>
            {
                return await ExecuteAsync();
            });
        }

        /// <summary>
        /// Builds and sends only; the response handler does not run.
        /// </summary>
        public async Task<ServiceResponse<T>> ExecuteRequestOnly()
        {
            return await service.ExecuteRequestOnly(Build());
        }

        /// <summary>
        /// Adds the guest's identity headers, plus the customer's email and password headers when
        /// the guest has a customer. These go through AddHeader, so calling this twice on one
        /// builder sends each value twice.
        /// </summary>
        public ServiceRequestBuilder<T> AddGuestAndCustomerHeaders(Model.Guest guest)
        {
            AddGuestHeaders(guest);
            if (guest.Customer != null)
            {
                AddHeader("x-api-customer", guest.Customer.EmailAddress);
                AddHeader("x-api-password", guest.Customer.Password);
            }
            return this;
        }

        public ServiceRequestBuilder<T> AddGuestHeaders(Model.Guest guest)
        {
            AddHeader("x-api-username", guest.Id);
            AddHeader("x-api-key", guest.SecretToken);
            return this;
        }
    }
}
