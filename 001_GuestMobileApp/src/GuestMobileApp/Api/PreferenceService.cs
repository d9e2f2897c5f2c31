/*
 * Reads preference metadata from the guest API: the preference types, optionally limited to one
 * category, and the values of one named type. Each method builds a GET from BaseUrl, passes the
 * optional success and failure callbacks to the builder, executes at once and returns the
 * response. None of these requests attach guest or customer headers.
 */
using System;
using System.Threading.Tasks;
using GuestMobileApp.Model;
using GuestMobileApp.Net;

namespace GuestMobileApp.Api
{
    public class PreferenceService : Client
    {
        public PreferenceService(Service service, string baseUrl) : base(service, baseUrl) {}

        /// <summary>
        /// Get preference types by a given category.
        /// </summary>
        /// <returns>a list of preference types corresponding to the given category.</returns>
        public async Task<ServiceResponse<Resources<PreferenceType>>> GetPreferenceTypes(
            string category, Action<ServiceResponse<Resources<PreferenceType>>> success = null,
            Action<ServiceResponse<Resources<PreferenceType>>> failure = null)
        {
            // Filters by category, asks for the inlineValues projection and requests sorting by
            // weight.
            return await service.RequestJson<Resources<PreferenceType>>("GET", $"{BaseUrl}/guest-api/preferenceTypes/search/findAllByCategory")
                .SetParam("category", category)
                .SetParam("projection", "inlineValues")
                .SetParam("sort", "weight")
                .SuccessOnMain(success)
                .FailureOnMain(failure)
                .ExecuteAsync();
        }

        /// <summary>
        /// Get preference types
        /// </summary>
        /// <returns>a list of preference types.</returns>
        public async Task<ServiceResponse<Resources<PreferenceType>>> GetPreferenceTypes(
            Action<ServiceResponse<Resources<PreferenceType>>> success = null,
            Action<ServiceResponse<Resources<PreferenceType>>> failure = null)
        {
            // Fetches the types of every category in one request, sorted by category first and
            // then by weight.
            return await service.RequestJson<Resources<PreferenceType>>("GET", $"{BaseUrl}/guest-api/preferenceTypes")
                .SetParam("sort", "category,weight")
                .SuccessOnMain(success)
                .FailureOnMain(failure)
                .ExecuteAsync();
        }

        /// <summary>
        /// Get preference values for a given preferencetype name.
        /// </summary>
        /// <returns>a list of preference values corresponding to a given preferencetype name.</returns>
        public async Task<ServiceResponse<Resources<Preference>>> GetPreferenceTypeValues(
            string preferenceTypeName, Action<ServiceResponse<Resources<Preference>>> success = null,
            Action<ServiceResponse<Resources<Preference>>> failure = null)
        {
            // Size is fixed at 1000, so one request can return up to 1000 values of the type,
            // sorted by weight ascending. The response is held only to be returned unchanged.
            var response = await service.RequestJson<Resources<Preference>>("GET", $"{BaseUrl}/guest-api/preferenceValues/search/findByPreferenceTypeName")
                .SetParam("name", preferenceTypeName)
                .SetParam("sort", "weight,asc")
                .SetParam("size", 1000)
                .SuccessOnMain(success)
                .FailureOnMain(failure)
                .ExecuteAsync();

            return response;
        }
    }
}
