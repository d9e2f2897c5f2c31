/*
 * Declares a guest's preference operations: reading preferences, reading and replacing the enabled
 * preference types, and setting one preference from a single value or a list. Every method takes
 * the guest first and optional success and failure callbacks last, and returns the response as a
 * Task.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using GuestMobileApp.Model;
using GuestMobileApp.Net;

namespace GuestMobileApp.Api
{
    public interface IGuestService
    {		  
        /// <summary>
        /// type and category are optional filters that default to null.
        /// </summary>
        Task<ServiceResponse<Resources<Preference>>> GetPreferences(
			Guest guest, 
            string type = null, string category = null, 
		    System.Action<ServiceResponse<Resources<Preference>>> success = null, 
		    System.Action<ServiceResponse<Resources<Preference>>> failure = null);

		Task<ServiceResponse<Resources<PreferenceType>>> GetEnabledPreferences(Guest guest, System.Action<ServiceResponse<Resources<PreferenceType>>> success = null, System.Action<ServiceResponse<Resources<PreferenceType>>> failure = null);

		Task<ServiceResponse<byte[]>> SetEnabledPreferences(Guest guest, 
            List<PreferenceType> enabledPreferences, 
			System.Action<ServiceResponse<byte[]>> success = null, 
			System.Action<ServiceResponse<byte[]>> failure = null);
        Task<ServiceResponse<Resources<Preference>>> SetPreference(Guest guest, string preferenceTypeName, string preferenceValue, string projection = null, System.Action<ServiceResponse<Resources<Preference>>> success = null, System.Action<ServiceResponse<Resources<Preference>>> failure = null);
        /// <summary>
        /// The single-value overload defaults projection to null, but this list overload defaults
        /// it to "preferences".
        /// </summary>
        Task<ServiceResponse<Resources<Preference>>> SetPreference(Guest guest, string preferenceTypeName, List<string> preferenceValues, string projection = "preferences", System.Action<ServiceResponse<Resources<Preference>>> success = null, System.Action<ServiceResponse<Resources<Preference>>> failure = null);
    }
}
