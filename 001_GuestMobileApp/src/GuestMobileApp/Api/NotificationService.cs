using System;
using System.Collections.Generic;
using GuestMobileApp.Model;
using GuestMobileApp.Net;
using System.Threading.Tasks;

namespace GuestMobileApp.Api
{
    /// <summary>
    /// Requests to the notification-api endpoints, sent through the shared service with the base
    /// url given to the constructor.
    /// </summary>
    public class NotificationService : Client
    {
        public NotificationService(Service service, string baseUrl) : base(service, baseUrl)
        {
        }
        
        /// <summary>
        /// Creates a PATCH request for the notification-api service's device endpoint.
        /// </summary>
        /// <param name="guest">The guest whose device is patched</param>
        /// <param name="patch">dictionary of patch fields.</param>
        /// <param name="success">Sets the callback to invoke if the request is successful</param>
        /// <param name="failure">Sets the callback to invoke if the request fails</param>
        /// <returns>A Task to await the request.</returns>
        public async Task<ServiceResponse<Device>> PatchDevice(Guest guest, Dictionary<string,object> patch,
            Action<ServiceResponse<Device>> success = null,
            Action<ServiceResponse<Device>> failure = null)
        {
            // The device id in the path comes from the guest, so the guest must carry a DeviceId.
            // The result is returned whether or not the callbacks are given.
            return await service.RequestJson<Device>("PATCH", $"{BaseUrl}/notification-api/devices/{guest.DeviceId}")
                .AddGuestHeaders(guest)
                .Content("application/json",patch)
                .SuccessOnMain(success)
                .FailureOnMain(failure)
                .ExecuteAsync();
        }

        public async Task<ServiceResponse<PagedResources<NotificationLog>>> GetPagedNotifications(Guest guest, int page, int size = 20, string sort = null ,Action<ServiceResponse<PagedResources<NotificationLog>>> success = null, Action<ServiceResponse<PagedResources<NotificationLog>>> failure = null, Action<ServiceResponse<PagedResources<NotificationLog>>> after = null)
        {
            // Sorting falls back to "date,desc" when sort is null. Page and size go as query
            // parameters, and size defaults to 20. The after callback is set for every outcome,
            // besides success or failure.
            return await service.RequestJson<PagedResources<NotificationLog>>("GET", $"{BaseUrl}/notification-api/notificationLogs/search/findGuestNotifications")
                .SetParam("page", page)
                .SetParam("size", size)
                .SetParam("sort", sort ?? "date,desc")
                .AddGuestHeaders(guest)
                .SuccessOnMain(success)
                .FailureOnMain(failure)
                .AfterOnMain(after)
                .ExecuteAsync();
        }
    }
}
