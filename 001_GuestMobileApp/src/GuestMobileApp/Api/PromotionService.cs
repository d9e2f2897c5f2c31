/*
 * Fetches CMS promotions through the service and base URL inherited from Client. FindAll returns
 * the promotion list as plain JSON. FindById and FindByAlias each request one promotion detail
 * with store, gender and paging parameters, and pass the body through DeserializePromotionDetail.
 * Both lookups treat a 404 as an expected outcome: the failure handler skips default error
 * handling for it, and the deserializer still tries to read a detail from the 404 body.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using GuestMobileApp.Model;
using GuestMobileApp.Net;
using System.Threading.Tasks;
using GuestMobileApp.Cms.Model;
using GuestMobileApp.Manager;

namespace GuestMobileApp.Api
{
	public class PromotionService : Client
	{
		public PromotionService(Service service, string baseUrl) : base(service, baseUrl)
		{
		}

		public async Task<ServiceResponse<List<Promotion>>> FindAll()
		{
			return await service.RequestJson<List<Promotion>>("GET", BaseUrl + "/promotions")
								.ExecuteAsync();
		}

		/// <summary>
		/// Page and size default to the first page of ten, and gender is sent as the enum member's
		/// name in upper case.
		/// </summary>
		public async Task<ServiceResponse<PromotionDetail>> FindById(long id, int store, Gender gender, int page = 0, int size = 10)
		{
			return await service.RequestJson<PromotionDetail>("GET", $"{BaseUrl}/promotions/{id}")
                                .Deserialize(DeserializePromotionDetail)
                                .Failure(r =>
                                {
                                    // A 404 means there is no such promotion, so it is left for
                                    // the caller to check on the returned response instead of
                                    // going through the default handling.
                                    if (r.StatusCode != HttpStatusCode.NotFound)
                                    {
                                        r.DefaultErrorHandling();
                                    }
                                })
			                    .AddParam("store", store)
			                    .AddParam("gender", gender.ToString().ToUpper())
			                    .AddParam("page", page)
			                    .AddParam("size", size)
			                    .ExecuteAsync();
		}

        /// <summary>
        /// Same query as FindById, but it looks the promotion up by alias on the search endpoint
        /// instead of by an id in the path.
        /// </summary>
        public async Task<ServiceResponse<PromotionDetail>> FindByAlias(string alias, int store, Gender gender, int page = 0, int size = 10)
		{
            return await service.RequestJson<PromotionDetail>("GET", BaseUrl + "/promotions/search/findByAlias")
                                .Deserialize(DeserializePromotionDetail)
			                    .Failure(r =>
			                    {
                                    if (r.StatusCode != HttpStatusCode.NotFound)
                                    {
                                        r.DefaultErrorHandling();
                                    }
				                })
			                    .AddParam("alias", alias)
			                    .AddParam("store", store)
			                    .AddParam("gender", gender.ToString().ToUpper())
			                    .AddParam("page", page)
			                    .AddParam("size", size)
			                    .ExecuteAsync();
		}

        private static Task<PromotionDetail> DeserializePromotionDetail(ServiceRequest<PromotionDetail> request, HttpResponseMessage response, byte[] rawData, Exception exception)
        {
            // Every status other than 404 goes through the standard JSON deserializer, which
            // handles its own errors and exceptions.
            if (response.StatusCode != HttpStatusCode.NotFound)
            {
                return Service.DeserializeJson<PromotionDetail>(request, response, rawData, exception);
            }

            // A 404 body is parsed directly, and a body that is not valid PromotionDetail JSON
            // gives null instead of an exception.
            try
            {
                var json = Encoding.UTF8.GetString(rawData, 0, rawData.Length);
                var detail = JsonConvert.DeserializeObject<PromotionDetail>(json);
                return Task.FromResult(detail);
            }
            catch (Exception)
            {
                return Task.FromResult<PromotionDetail>(null);
            }
        }
	}
}
