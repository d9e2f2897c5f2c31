/*
 * Declares storage for a guest's preferences. Every method that takes a Guest returns a task of
 * ServiceResponse and accepts optional callbacks. The methods without a Guest read, set, enable,
 * disable or delete stored preferences. GetPreferences groups preferences under string keys, and
 * GetPreferencesAsParameters returns them as KeyValues, optionally filtered by category and type.
 * Enabled preference types form a separate list, which can be changed one type at a time, in bulk
 * by type names, wholesale, or locally.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GuestMobileApp.Model;
using GuestMobileApp.Net;

namespace GuestMobileApp.Manager
{
    public interface IPreferenceStorageManager
    {
        string PreferencesKey { get; }

        /// <summary>
        /// The callbacks here come failure first, then success, which is the reverse of
        /// SetPreference, so callers should pass them by name to avoid swapping them.
        /// </summary>
        Task<ServiceResponse<Resources<global::GuestMobileApp.Model.Preference>>> UpdatePreferences(Guest guest, Action<ServiceResponse<Resources<global::GuestMobileApp.Model.Preference>>> failure = null, Action<ServiceResponse<Resources<global::GuestMobileApp.Model.Preference>>> success = null);

        Dictionary<string, List<global::GuestMobileApp.Model.Preference>> GetPreferences();

        KeyValues GetPreferencesAsParameters(string categoryFilter = null, string typeFilter = null);

        void SetPreferencesLocally(List<global::GuestMobileApp.Model.Preference> preferences);

        Task<ServiceResponse<Resources<global::GuestMobileApp.Model.Preference>>> SetPreference(Guest guest, string name, string value, Action<ServiceResponse<Resources<global::GuestMobileApp.Model.Preference>>> success = null, Action<ServiceResponse<Resources<global::GuestMobileApp.Model.Preference>>> failure = null);

        /// <summary>
        /// As in UpdatePreferences, failure comes before success; value is a list of Preference
        /// objects for a single name.
        /// </summary>
        Task<ServiceResponse<Resources<global::GuestMobileApp.Model.Preference>>> SetMultiplePreferenceValues(Guest guest, string name, List<global::GuestMobileApp.Model.Preference> value, Action<ServiceResponse<Resources<global::GuestMobileApp.Model.Preference>>> failure = null, Action<ServiceResponse<Resources<global::GuestMobileApp.Model.Preference>>> success = null);

		/// <summary>
		/// Takes type names as plain strings and adds an after callback that the single-type
		/// EnablePreference lacks; the response carries PreferenceType resources rather than bytes.
		/// </summary>
		Task<ServiceResponse<Resources<PreferenceType>>> EnablePreferences(Guest guest, List<string> preferenceTypeNames, Action<ServiceResponse<Resources<PreferenceType>>> success = null, Action<ServiceResponse<Resources<PreferenceType>>> failure = null, Action<ServiceResponse<Resources<PreferenceType>>> after = null);

        Task<ServiceResponse<Resources<PreferenceType>>> DisablePreferences(Guest guest, List<string> preferenceTypeNames, Action<ServiceResponse<Resources<PreferenceType>>> success = null, Action<ServiceResponse<Resources<PreferenceType>>> failure = null, Action<ServiceResponse<Resources<PreferenceType>>> after = null);
        List<global::GuestMobileApp.Model.Preference> GetPreference(PreferenceType preferenceType);

        Task<ServiceResponse<Resources<PreferenceType>>> UpdateEnabledPreferences(Guest guest, Action<ServiceResponse<Resources<PreferenceType>>> success = null, Action<ServiceResponse<Resources<PreferenceType>>> failure = null);

        List<PreferenceType> EnablePreferenceLocally(PreferenceType type);

        List<PreferenceType> DisablePreferenceLocally(PreferenceType preferenceType);

        void SetEnabledPreferenceLocally(List<PreferenceType> preferences);

        /// <summary>
        /// Unlike the list-based enable and disable calls, this returns a raw byte response instead
        /// of parsed resources.
        /// </summary>
        Task<ServiceResponse<byte[]>> EnablePreference(Guest guest, PreferenceType preferenceType, Action<ServiceResponse<byte[]>> success = null, Action<ServiceResponse<byte[]>> failure = null);

        Task<ServiceResponse<byte[]>> DisablePreference(Guest guest, PreferenceType preferenceType, Action<ServiceResponse<byte[]>> success = null, Action<ServiceResponse<byte[]>> failure = null);

        List<global::GuestMobileApp.Model.PreferenceType> GetEnabledPreferences();

        Task<ServiceResponse<byte[]>> SetEnabledPreferences(Guest guest, List<PreferenceType> enabledPreferenceTypes, Action<ServiceResponse<byte[]>> success = null, Action<ServiceResponse<byte[]>> failure = null);

        /// <summary>
        /// The two overloads accept either a PreferenceType or its type as a string.
        /// </summary>
        bool IsPreferenceEnabled(PreferenceType preferenceType);

        bool IsPreferenceEnabled(string type);

        void DeleteLocalPreferences();
    }
}
