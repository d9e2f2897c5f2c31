/*
 * Base for the API clients, holding the request service and the base URL their request paths are
 * built on.
 */
using GuestMobileApp.Net;

namespace GuestMobileApp.Api
{
	public class Client
	{
		protected readonly Service service;
		protected string BaseUrl { get; }

		public Client(Service service, string baseUrl)
		{
			this.service = service;
			this.BaseUrl = baseUrl;
		}

		public Client(Service service)
		{
			this.service = service;
		}
	}
}
