using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GuestMobileApp.Api;
using GuestMobileApp.LocalSettings;
using GuestMobileApp.Model;
using GuestMobileApp.Net;
using Newtonsoft.Json;

namespace GuestMobileApp.Manager
{
	/// <summary>
	/// Abstract preference storage manager: handles preference business logic applicable for any kind of user.
	/// </summary>
	public abstract class AbstractPreferenceStorageManager<T> : IPreferenceStorageManager where T : IGuestService
	{
		protected readonly IStorageManager storageManager;
		protected readonly T guestService;
		protected readonly string preferencesKey;
		protected readonly string enabledPreferencesKey;

		/// <summary>
		/// Gets the preferences key. This is used by the migration to migrate preferences from one guest to another
		/// </summary>
		/// <value>The preferences key.</value>
		public string PreferencesKey
		{
			get { return preferencesKey; }
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Manager.AbstractPreferenceStorageManager{T}" /> class.
		/// </summary>
		/// <param name="storageManager">Storage manager.</param>
		/// <param name="guestService">Guest service.</param>
		/// <param name="preferencesKey">Preferences key.</param>
		/// <param name="enabledPreferencesKey">Enabled preferences key.</param>
		public AbstractPreferenceStorageManager(IStorageManager storageManager, T guestService, string preferencesKey, string enabledPreferencesKey)
		{
			this.storageManager = storageManager;
			this.guestService = guestService;
			this.preferencesKey = preferencesKey;
			this.enabledPreferencesKey = enabledPreferencesKey;
		}

		#region Update Preferences

		/// <summary>
		/// Updates the preferences from their current values as told by the server, locally, then responds with a success.
		/// </summary>
		/// <param name="guest">Guest.</param>
		public async Task<ServiceResponse<Resources<Preference>>> UpdatePreferences(Guest guest, Action<ServiceResponse<Resources<Preference>>> failure = null, Action<ServiceResponse<Resources<Preference>>> success = null)
		{
			return await guestService.GetPreferences(guest, null, null, response =>
			{
				// The local copy is overwritten only on a successful response, and before the
				// caller's success callback runs, so the callback already sees the new values.
				SetPreferencesLocally(response.Data.Content);

				success?.Invoke(response);
			}, failure);
		}

		public Dictionary<string, List<Preference>> GetPreferences()
		{
			// A missing key yields a new empty dictionary, so callers never get null. That empty
			// dictionary is not stored.
			return storageManager.ObjectForKey<Dictionary<string, List<Preference>>>(preferencesKey) ?? new Dictionary<string, List<Preference>>();
		}

		/// <summary>
		/// Filters down the GuestPreferences by type, cat or none, then generates an object readable by the network manager as query parameters
		/// </summary>
		/// <returns>The preferences as parameters.</returns>
		/// <param name="categoryFilter">Category filter. (Nullable)</param>
		/// <param name="typeFilter">Type filter. (Nullable)</param>
		public KeyValues GetPreferencesAsParameters(string categoryFilter = null, string typeFilter = null)
		{
			var filteredPreferences = GetPreferences();

			if (categoryFilter != null)
			{
				// Each group holds preferences of one Type (see SetPreferencesLocally), so its
				// first item stands for the whole group. A group with an empty list never matches
				// a non-null filter.
				filteredPreferences = filteredPreferences.Where(item => item.Value.FirstOrDefault()?.Category == categoryFilter).ToDictionary(i => i.Key, i => i.Value);
			}

			if (typeFilter != null)
			{
				filteredPreferences = filteredPreferences.Where(item => item.Value.FirstOrDefault()?.Type == typeFilter).ToDictionary(i => i.Key, i => i.Value);
			}

			var parameters = new KeyValues();
			foreach (var keyValue in filteredPreferences)
			{
				// Each Type key carries all of its values. For example, two "size" preferences "M"
				// and "L" give size = ["M", "L"].
				parameters.Set(keyValue.Key, keyValue.Value.Select(pref => pref.Value));
			}

			return parameters;
		}

		/// <summary>
		/// Sets the preferences locally. Useful after a successful call to setPreference
		/// </summary>
		/// <param name="preferences">Preferences.</param>
		public void SetPreferencesLocally(List<Preference> preferences)
		{
			//Organize by preference Type
			var typeBasedPrefs = new Dictionary<string, List<Preference>>();

			// The stored dictionary is rebuilt from this list alone, so any type missing from the
			// list is dropped locally. An empty list stores an empty dictionary. A null Type
			// throws, because Dictionary rejects null keys.
			foreach (var preference in preferences)
			{
				if (!typeBasedPrefs.ContainsKey(preference.Type))
				{
					typeBasedPrefs[preference.Type] = new List<Preference>();
				}

				typeBasedPrefs[preference.Type].Add(preference);
			}
			// The whole grouped dictionary is written under one key, replacing the previous
			// contents.
			storageManager.SetObject(typeBasedPrefs, preferencesKey);
		}

		/// <summary>
		/// Sets (adds or updates) single preference value to the API.
		/// </summary>
		/// <returns>The preference.</returns>
		/// <param name="guest">Guest.</param>
		/// <param name="name">Name.</param>
		/// <param name="value">Value.</param>
		/// <param name="success">What happens when the preference is successfully stored remotely and locally.</param>
		/// <param name="failure">What happens when the preference isn't successfully stored remotely</param>
		public async Task<ServiceResponse<Resources<Preference>>> SetPreference(Guest guest, string name, string value, Action<ServiceResponse<Resources<Preference>>> success = null, Action<ServiceResponse<Resources<Preference>>> failure = null)
		{
			return await guestService.SetPreference(guest, name, value, "preferences", response =>
			{
				SetPreferencesLocally(response.Data.Content);

				success?.Invoke(response);
			}, failure);
		}

		/// <summary>
		/// Sets the guest or customer's multiple preferences as error taggable.
		/// For example if a user is pescetarian, they might not select fish as a favorite food.
		/// We'd want to save pescetarian as being incompatible with fish, but don't want to save the absence of fish as a favorite food, because fish could still be a favorite food by itself.
		/// </summary>
		/// <returns>The guest or customer multiple favorite category clothing preferences.</returns>
		/// <param name="guest">Guest.</param>
		/// <param name="name">Name.</param>
		/// <param name="value">Preferences whose values are stored as one comma separated value.</param>
		/// <param name="success">Success.</param>
		/// <param name="failure">Failure.</param>
		public async Task<ServiceResponse<Resources<Preference>>> SetMultiplePreferenceValues(Guest guest, string name, List<Preference> value, Action<ServiceResponse<Resources<Preference>>> success = null, Action<ServiceResponse<Resources<Preference>>> failure = null)
		{
			// Values are joined in list order; for example, "fish" and "meat" become "fish,meat".
			// An empty list sends an empty string.
			return await SetPreference(guest, name, string.Join(",", value.Select(pref => pref.Value)), success, failure);
		}

		#endregion

		#region GuestPreferences Standard

		public List<Preference> GetPreference(PreferenceType preferenceType)
		{
			var allPrefs = GetPreferences();
			// This returns null, not an empty list, when nothing is stored for the type. Groups
			// are keyed by Preference.Type and looked up by PreferenceType.Name.
			return allPrefs.ContainsKey(preferenceType.Name) ? allPrefs[preferenceType.Name] : null;
		}

		#endregion

		#region CustomerPreferences Standard

		/// <summary>
		/// Updates the enabled preferences from their current are by calling the server.
		/// </summary>
		/// <param name="guest">Guest.</param>
		public async Task<ServiceResponse<Resources<PreferenceType>>> UpdateEnabledPreferences(Guest guest, Action<ServiceResponse<Resources<PreferenceType>>> success = null, Action<ServiceResponse<Resources<PreferenceType>>> failure = null)
		{
			return await guestService.GetEnabledPreferences(guest, response =>
			{
				SetEnabledPreferenceLocally(response.Data.Content);

				success?.Invoke(response);
			}, failure);
		}

		public List<PreferenceType> EnablePreferenceLocally(PreferenceType type)
		{
			var currentTypes = GetEnabledPreferences();
			// Enabled types are matched by Name, not by reference, so the stored list holds at
			// most one entry per Name when changed through this method.
			if (!IsPreferenceEnabled(type))
			{
				currentTypes.Add(type);
			}
			SetEnabledPreferenceLocally(currentTypes);
			return currentTypes;
		}

		public List<PreferenceType> DisablePreferenceLocally(PreferenceType preferenceType)
		{
			// Every entry with this Name is removed, including any duplicates already stored.
			var currentTypes = GetEnabledPreferences().Where(pt => pt.Name != preferenceType.Name).ToList();
			SetEnabledPreferenceLocally(currentTypes);
			return currentTypes;
		}

		public void SetEnabledPreferenceLocally(List<PreferenceType> preferences)
		{
			storageManager.SetObject(preferences, enabledPreferencesKey);
		}

		/// <summary>
		/// Enables the preference on the remote and locally.
		/// </summary>
		/// <param name="guest"></param>
		/// <param name="preferenceType"></param>
		public async Task<ServiceResponse<byte[]>> EnablePreference(Guest guest, PreferenceType preferenceType, Action<ServiceResponse<byte[]>> success = null, Action<ServiceResponse<byte[]>> failure = null)
		{
			// The prior state is captured before the local update, so a failed remote call only
			// removes the type if this call added it. A type that was already enabled stays
			// enabled.
			var wasEnabled = GetEnabledPreferences().Any(pt => pt.Name == preferenceType.Name);
			// This is an optimistic update: the local list changes before the server answers, so
			// IsPreferenceEnabled reflects the change right away.
			var currentTypes = EnablePreferenceLocally(preferenceType);
			return await SetEnabledPreferences(guest, currentTypes, success, response =>
			{
				if (!wasEnabled) DisablePreferenceLocally(preferenceType);
				failure?.Invoke(response);
			});
		}

		/// <summary>
		/// Disables the preference remotely and locally.
		/// </summary>
		/// <param name="guest"></param>
		/// <param name="preferenceType"></param>
		public async Task<ServiceResponse<byte[]>> DisablePreference(Guest guest, PreferenceType preferenceType, Action<ServiceResponse<byte[]>> success = null, Action<ServiceResponse<byte[]>> failure = null)
		{
			// The type is removed locally before the remote call. If the call fails, it is added
			// back below; EnablePreferenceLocally never adds a second entry with the same Name.
			var currentTypes = DisablePreferenceLocally(preferenceType);
			return await SetEnabledPreferences(guest, currentTypes, success, response =>
			{
				EnablePreferenceLocally(preferenceType);
				failure?.Invoke(response);
			});
		}

		public List<PreferenceType> GetEnabledPreferences()
		{
			return storageManager.ObjectForKey<List<PreferenceType>>(enabledPreferencesKey) ?? new List<PreferenceType>();
		}

		/// <summary>
		/// Sets the collection of enabled preferences as an array of category.type
		/// </summary>
		/// The set enabled preferences.
		/// <param name="guest">Guest.</param>
		/// <param name="enabledPreferenceTypes">Enabled preference types.</param>
		public async Task<ServiceResponse<byte[]>> SetEnabledPreferences(Guest guest, List<PreferenceType> enabledPreferenceTypes, Action<ServiceResponse<byte[]>> success = null, Action<ServiceResponse<byte[]>> failure = null)
		{
			return await guestService.SetEnabledPreferences(guest, enabledPreferenceTypes, response =>
			{
				// On success, the stored enabled list is replaced with exactly the list that was
				// sent. On failure it is left as the caller's rollback made it.
				SetEnabledPreferenceLocally(enabledPreferenceTypes);

				success?.Invoke(response);
			}, failure);
		}

		public bool IsPreferenceEnabled(PreferenceType preferenceType)
		{
			return GetEnabledPreferences().Any(enabledType => enabledType.Name == preferenceType.Name);
		}

		public bool IsPreferenceEnabled(string type)
		{
			return GetEnabledPreferences().Any(enabledType => enabledType.Name == type);
		}

		#endregion

		#region Cleanup

		public void DeleteLocalPreferences()
		{
			// Both the preference values and the enabled types are cleared, so later reads return
			// empty collections.
			storageManager.RemoveObject(preferencesKey);
			storageManager.RemoveObject(enabledPreferencesKey);
		}

		#endregion

		#region Abstract

		/// <summary>
		/// Enables the given preferences remotely
		/// </summary>
		/// <param name="guest"></param>
		/// <param name="preferenceTypeNames"></param>
		public abstract Task<ServiceResponse<Resources<PreferenceType>>> EnablePreferences(Guest guest, List<string> preferenceTypeNames, Action<ServiceResponse<Resources<PreferenceType>>> success = null, Action<ServiceResponse<Resources<PreferenceType>>> failure = null, Action<ServiceResponse<Resources<PreferenceType>>> after = null);

		/// <summary>
		/// Disables the given preferences remotely (not local only)
		/// </summary>
		/// <param name="guest"></param>
		/// <param name="preferenceTypeNames"></param>
		public abstract Task<ServiceResponse<Resources<PreferenceType>>> DisablePreferences(Guest guest, List<string> preferenceTypeNames, Action<ServiceResponse<Resources<PreferenceType>>> success = null, Action<ServiceResponse<Resources<PreferenceType>>> failure = null, Action<ServiceResponse<Resources<PreferenceType>>> after = null);

		#endregion
	}

	/// <summary>
	/// CustomerPreferenceManager contains all the business logic for the CustomerPreferenceModel.
	/// </summary>
	public class CustomerPreferenceManager : AbstractPreferenceStorageManager<CustomerService>
	{
		protected readonly CustomerService customerService;

		public CustomerPreferenceManager(IStorageManager storageManager, CustomerService customerService, string preferencesKey, string enabledPreferencesKey) : base(storageManager, customerService, preferencesKey, enabledPreferencesKey)
		{
			this.customerService = customerService;
		}

		#region GuestPreferences Standard

		/// <summary>
		/// Customers do not currently have preferences that can be enabled and disabled. Method 
		/// left here just for symmetery. If you want to enable a preference for a guest,
		/// request a GuestPreferenceManager instance from the context.
		/// </summary>
		/// <returns></returns>
		/// <param name="preferenceTypeNames"></param>
		public override Task<ServiceResponse<Resources<PreferenceType>>> EnablePreferences(Guest guest, List<string> preferenceTypeNames, Action<ServiceResponse<Resources<PreferenceType>>> success = null, Action<ServiceResponse<Resources<PreferenceType>>> failure = null, Action<ServiceResponse<Resources<PreferenceType>>> after = null)
		{
			// This method is not async, so the exception is thrown at the call itself rather than
			// through the returned Task.
			throw new NotImplementedException("Customers do not currently have preferences that can be enabled and disabled. You probably meant to enable a preference for a guest. Specificially request a GuestPreferenceManager instance from the context. If you find yourself truely needing this feature, guest-api will need some backend endpoints created.");
		}

		/// <summary>
		/// Customers do not currently have preferences that can be enabled and disabled. Method 
		/// left here just for symmetery. If you want to disable a preference for a guest,
		/// request a GuestPreferenceManager instance from the context.
		/// </summary>
		/// <returns></returns>
		/// <param name="preferenceTypeNames"></param>
		public override Task<ServiceResponse<Resources<PreferenceType>>> DisablePreferences(Guest guest, List<string> preferenceTypeNames, Action<ServiceResponse<Resources<PreferenceType>>> success = null, Action<ServiceResponse<Resources<PreferenceType>>> failure = null, Action<ServiceResponse<Resources<PreferenceType>>> after = null)
		{
			throw new NotImplementedException("Customers do not currently have preferences that can be enabled and disabled. You probably meant to enable a preference for a guest. Specificially request a GuestPreferenceManager instance from the context. If you find yourself truely needing this feature, guest-api will need some backend endpoints created.");
		}

		#endregion

		#region CustomerPreferences Standard

		public async Task<ServiceResponse<Resources<Preference>>> SetMultiplePreferences(Guest guest, KeyValues preferenceParams, Action<ServiceResponse<Resources<Preference>>> success = null, Action<ServiceResponse<Resources<Preference>>> failure = null, Action<ServiceResponse<Resources<Preference>>> after = null)
		{
			// As with SetPreference, the local copy is replaced with the server's list only on
			// success. The after callback is passed through to the service untouched.
			return await customerService.SetMultiplePreferences(guest, preferenceParams, "preferences", response =>
			{
				SetPreferencesLocally(response.Data.Content);

				success?.Invoke(response);
			}, failure, after);
		}

		#endregion
	}
}
