/*
 * Reports whether the device is connected and declares generic handlers that take a service
 * response and asynchronously return one.
 */
using System.Threading.Tasks;

namespace GuestMobileApp.Net
{
    public interface INetworkConnection
    {
        bool IsConnected { get; }
    }

    public interface IServiceResponseHandler
    {
        Task<ServiceResponse<T>> HandleResponse<T>(ServiceResponse<T> serviceResponse);
        Task<ServiceResponse<T>> DefaultErrorHandling<T>(ServiceResponse<T> serviceResponse);
	}
}
