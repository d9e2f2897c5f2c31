/*
 * Processes every service response after a request finishes. HandleResponseLoop runs success
 * callbacks, or passes failures through HandleFailedResponse, which shows alerts for API and
 * validation errors, calls the request's failure callbacks or handles 403 Forbidden. Failures that
 * nothing handled are retried through ServiceTaskQueue behind a single shared "Network Error"
 * alert. A callback can call DefaultErrorHandling to throw a marker exception, and the loop then
 * handles the same response again with callbacks suppressed. Callbacks ending in "OnMain" run on
 * the UI thread through ExecuteOnMain, and the After callbacks run once at the end whatever the
 * outcome.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using GuestMobileApp.Api.Exceptions;
using GuestMobileApp.Configuration;
using GuestMobileApp.Manager;
using GuestMobileApp.Util;
using GuestMobileApp.Views.GuestProfile;
using Xamarin.Forms;

namespace GuestMobileApp.Net
{
	public class ServiceResponseHandler : IServiceResponseHandler
	{
		protected readonly IAlertUtil alertUtil;
		protected virtual Task AlertAsync(string title, string message, string positiveButton, string negativeButton = null, Action positiveAction = null, Action negativeAction = null, Func<Task> positiveFunc = null, Func<Task> negativeFunc = null) => alertUtil.AlertAsync(title,message,positiveButton,negativeButton,positiveAction, negativeAction,positiveFunc,negativeFunc);
		/// <summary>
		/// Shared by every request handled by this instance; it is started in the constructor.
		/// </summary>
		protected readonly ServiceTaskQueue queue = new ServiceTaskQueue();
		/// <summary>
		/// Set while a network failure alert is shown, so concurrent failures queue their retries
		/// behind that one alert instead of opening more.
		/// </summary>
		protected bool isAlertPresented = false;
		protected readonly object alertLock = new object();
		/// <summary>
		/// Set while the forbidden login alert is shown, so at most one is open at a time.
		/// </summary>
		protected bool isForbiddenPresented = false;
		protected readonly object forbiddenLock = new object();

		public ServiceResponseHandler (IAlertUtil alertUtil)
		{
			this.alertUtil = alertUtil;
			queue.Start ();
		}

		/// <summary>
		/// Runs an action on the UI thread and waits until it finishes,
		/// rethrowing any exception the action raised.
		/// </summary>
		/// <returns></returns>
		/// <param name="action">Action.</param>
		protected virtual async Task ExecuteOnMain (Action action)
		{
			Exception exception = null;
			// The semaphore starts at zero and is released in the finally block, so the caller
			// waits until the action has run on the UI thread even when it throws; the captured
			// exception is then rethrown to the caller.
			var semaphore = new SemaphoreSlim (0);
			Xamarin.Forms.Device.BeginInvokeOnMainThread (() => {
				try {
					action?.Invoke ();
				} catch (Exception e) {
					exception = e;
				} finally {
					semaphore.Release ();
				}
			});
			await semaphore.WaitAsync ();
			if (exception != null)
			{
				throw exception;
			}
		}

		public virtual async Task<ServiceResponse<T>> HandleResponse<T> (ServiceResponse<T> serviceResponse) => await HandleResponseLoop (serviceResponse);

		/// <summary>
		/// Callbacks call this to ask for default handling; the exception it throws is caught by
		/// HandleResponseLoop, which then reruns the handling without callbacks.
		/// </summary>
		public virtual Task<ServiceResponse<T>> DefaultErrorHandling<T> (ServiceResponse<T> serviceResponse) => throw new DefaultErrorHandlingException ("DefaultErrorHandling() should only be called within a Service callback.");

		private async Task<ServiceResponse<T>> HandleResponseLoop<T> (ServiceResponse<T> serviceResponse)
		{
			// False only after a callback called DefaultErrorHandling, so the next pass skips the
			// failure and validation callbacks and uses the built-in handling.
			var executeCallbacks = true;
			while (true)
			{
				try
				{
					ServiceRequest<T> serviceRequest = serviceResponse.Request;
					// This exception is not the marker type caught below, so it leaves the loop
					// and the After callbacks do not run.
					if (!serviceResponse.HasException && !serviceResponse.HasResponse)
					{
						throw new Exception ("No response from server.");
					}
					// Success callbacks run in a fixed order: UI thread first, then the plain
					// action, then the async one.
					if (serviceResponse.IsSuccess)
					{
						
						await ExecuteOnMain (() => serviceRequest.SuccessOnMain?.Invoke(serviceResponse));
						serviceRequest.Success?.Invoke(serviceResponse);
						if (serviceRequest.SuccessAsync != null)
						{
							await serviceRequest.SuccessAsync(serviceResponse);
						}

						break;
					}
					// True means an alert or callback handled the failure and no retry is tried.
					if (await HandleFailedResponse (serviceResponse, executeCallbacks))
					{
						break;
					}
					// A request that turned off default error handling stops here after its own
					// callbacks, unless a callback asked for the default handling, in which case
					// the request goes on to retry.
					if (!serviceRequest.IsDefaultErrorHandlingEnabled && executeCallbacks)
					{
						break;
					}
					// A successful retry loops back through the same checks with callbacks allowed
					// again.
					ServiceResponse<T> retryResponse = await RetryFailedRequest (serviceResponse);
					if (retryResponse == null)
					{
						break;
					}
					serviceResponse = retryResponse;
					executeCallbacks = true;
				}
				catch (DefaultErrorHandlingException)
				{
					// Loops again on the same response instead of leaving, so the built-in
					// handling runs once callbacks are suppressed.
					executeCallbacks = false;
				}
			}
			// Runs after the loop on every exit path except an exception, using the latest
			// response, which is the retried one if a retry happened.
			var afterOnMain = serviceResponse?.Request?.AfterOnMain;
			await ExecuteOnMain(() => afterOnMain?.Invoke(serviceResponse));
			serviceResponse?.Request?.After?.Invoke(serviceResponse);
			await (serviceResponse?.Request?.AfterAsync?.Invoke(serviceResponse) ?? Task.CompletedTask);
			return serviceResponse;
		}

		/// <summary>
		/// service has failed and there are some callbacks. This is the main decision tree. 
		/// </summary>
		/// <param name="serviceResponse"></param>
		/// <param name="executeCallbacks"></param>
		/// <typeparam name="T"></typeparam>
		/// <returns></returns>
		protected virtual async Task<bool> HandleFailedResponse<T> (ServiceResponse<T> serviceResponse, bool executeCallbacks)
		{
			// Checks run in priority order: API exception, validation errors, request failure
			// callbacks, then 403 Forbidden; returning false leaves the response to be retried.
			if (serviceResponse.HasApiException)
			{
				await HandleApiException (serviceResponse);
				return true;
			}
			if (serviceResponse.HasValidationErrors)
			{
				await HandleValidationFailure (serviceResponse, executeCallbacks);
				return true;
			}
			Action<ServiceResponse<T>> failure = serviceResponse.Request?.Failure;
			Action<ServiceResponse<T>> failureOnMain = serviceResponse.Request?.FailureOnMain;
			var failureAsync = serviceResponse.Request?.FailureAsync;
			if (executeCallbacks)
			{
				// Failure callbacks count as handling only when at least one is set; otherwise a
				// 403 still reaches HandleForbidden.
				if (failure != null || failureOnMain != null || failureAsync !=null )
				{
					await ExecuteOnMain(() => failureOnMain?.Invoke(serviceResponse));
					failure?.Invoke(serviceResponse);
					if (failureAsync != null)
					{
						await failureAsync(serviceResponse);
					}
					return true;
				}
			}
			if (serviceResponse.StatusCode == HttpStatusCode.Forbidden)
			{
				await HandleForbidden (serviceResponse);
				return true;
			}
			return false;
		}

		protected virtual async Task<ServiceResponse<T>> RetryFailedRequest<T> (ServiceResponse<T> serviceResponse)
		{
			ServiceResponse<T> retryResponse = null;
			var tasks = new List<Task>();
			// The check and set of isAlertPresented happen under the lock so that only one failing
			// request opens the alert.
			lock (alertLock)
			{
				if (!isAlertPresented)
				{
					isAlertPresented = true;
					// The first failure queues both the alert and its own retry; the alert's Retry
					// button calls ExecuteAllParallel and Cancel calls CancelAll on the same
					// queue.
					tasks.AddRange (queue.ExecuteAll (
						async () => {
							await FailureAlertAsync(serviceResponse);
							isAlertPresented = false;
						},
						async () => {
							retryResponse = await RetryAsync (serviceResponse);
						}));
				}
				else
				{
					// While the alert is already shown, only a retry is queued, to be released by
					// that alert's buttons.
					tasks.Add(queue.Execute (async () => {
						retryResponse = await RetryAsync (serviceResponse);
					}));
				}
			}
			foreach (Task task in tasks)
			{
				await task;
			}

			// Stays null if the queued retry never assigns it, and the caller then ends its loop
			// with the original response.
			return retryResponse;
		}

		/// <summary>
		/// The Cancel button is offered only when the request is cancellable; otherwise the
		/// negative button is null.
		/// </summary>
		private Task FailureAlertAsync<T> (ServiceResponse<T> serviceResponse) => 
			AlertAsync("Network Error", "We were unable to reach Larkfield. Please check your Internet connection and press Retry.", "Retry", serviceResponse.Request.IsCancellable ? "Cancel" : null, queue.ExecuteAllParallel, queue.CancelAll, null, null);

		private async Task<ServiceResponse<T>> RetryAsync<T> (ServiceResponse<T> serviceResponse) => await serviceResponse.Service.ExecuteRequestOnly (serviceResponse.Request);

		/// <summary>
		/// Deprecated client or API codes show an upgrade prompt; any other code shows the server's
		/// message with no title.
		/// </summary>
		protected virtual async Task HandleApiException<T> (ServiceResponse<T> serviceResponse)
		{
			ApiExceptionMessage ex = serviceResponse.ApiException;

			if (ex.Code == "client.deprecated" || ex.Code == "api.deprecated")
			{
				await AlertAsync ("New Version Available!", "Your version of Larkfield is out of date. Please download the latest version.", "OK");
			}
			else
			{
				await AlertAsync (null, ex.Message, "OK");
			}
		}

		/// <summary>
		/// When callbacks are allowed and any validation handler is set, the handlers take over and
		/// no alert is shown.
		/// </summary>
		protected virtual async Task HandleValidationFailure<T> (ServiceResponse<T> serviceResponse, bool executeCallbacks)
		{
			Action<ServiceResponse<T>> validationHandler = serviceResponse.Request?.ValidationFailureOnMain;
			var validationAsync = serviceResponse.Request?.ValidationFailureAsync;
			var hasValidationHandlers = validationHandler != null || validationAsync != null;
			if (executeCallbacks && hasValidationHandlers)
			{
				if(validationHandler != null)
				   await ExecuteOnMain(() => validationHandler?.Invoke(serviceResponse));
				if (validationAsync != null)
				   await validationAsync(serviceResponse);
				return;
			}
			// Only reached after HasValidationErrors was true; only the first error's message is
			// shown.
			string message = serviceResponse.ValidationErrors.Errors[0].GetMessage();
			await AlertAsync(null, message, "OK");
		}

		protected virtual async Task HandleForbidden<T> (ServiceResponse<T> serviceResponse)
		{
			Task forbiddenTask = null;
			// A concurrent 403 that finds the alert already open returns at once without waiting
			// for login.
			lock (forbiddenLock)
			{
				if (!isForbiddenPresented)
				{
					isForbiddenPresented = true;
					forbiddenTask = Task.Run(async () => {
						await ForbiddenAlert(serviceResponse);
						isForbiddenPresented = false;
					});
				}
			}
			if (forbiddenTask != null)
			{
				await forbiddenTask;
			}
		}

		/// <summary>
		/// Repeats the prompt until login succeeds or a logout succeeds; a failed logout shows the
		/// alert again.
		/// </summary>
		protected virtual async Task ForbiddenAlert<T> (ServiceResponse<T> serviceResponse)
		{
			bool logoutCompleted = false;
			while (!logoutCompleted)
			{
				// Each prompt gets a fresh semaphore that stays closed until the chosen button's
				// async work has finished.
				var sempahore = new SemaphoreSlim(0);
				await AlertAsync ("Invalid username or password.", "Please log in to continue.", "Log In", "Cancel", async () => {
					logoutCompleted = await ShowLoginPage();
					sempahore.Release ();
				}, negativeFunc: async () => {
					logoutCompleted = await Logout ();
					sempahore.Release ();
				});
				await sempahore.WaitAsync ();
			}
		}

		/// <returns><c>true</c>, if if logout completed, <c>false</c> otherwise.</returns>
		private async Task<bool> ShowLoginPage ()
		{
			var logoutCompleted = false;
			SemaphoreSlim semaphore = new SemaphoreSlim (0);
			 
			// The login page is pushed on the UI thread; completing login counts as done, and
			// cancelling it falls back to a logout, whose result is returned.
			Xamarin.Forms.Device.BeginInvokeOnMainThread (() => {
				LoginPage.PushLoginPage (Application.Current.MainPage.Navigation, completedLogin: () => {
					logoutCompleted = true;
					semaphore.Release ();
				}, cancelledLogin: async () => {
					logoutCompleted = await Logout ();
					semaphore.Release ();
				});
			});
			await semaphore.WaitAsync ();
			return logoutCompleted;
		}

		/// <returns><c>true</c>, if logout completed, <c>false</c> otherwise.</returns>
		private async Task<bool> Logout ()
		{
			// Reports success only when the PreferenceManager logout result is not a failure.
			if ((await Context.Resolve<PreferenceManager>().Logout(null)).IsFailure)
			{
				return false;
			}
			return true;
		}

	}
}
