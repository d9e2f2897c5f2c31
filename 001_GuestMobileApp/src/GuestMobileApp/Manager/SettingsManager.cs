/*
 * Each named setting is bound to one storage key. Get always reads the device copy through
 * IStorageManager. Set on a remote setting writes the device copy first and then sends the
 * serialized value to SettingService for the current guest. The local object setting stays on the
 * device only, and its Set makes no network call. The typed subclasses differ only in which
 * storage-manager getter and setter they use and in how the value becomes text for the server.
 */
using System;
using System.Collections.Generic;
using GuestMobileApp.LocalSettings;
using GuestMobileApp.Model;
using GuestMobileApp.Api;
using GuestMobileApp.Util;
using GuestMobileApp.Net;
using GuestMobileApp.Configuration;
using GuestMobileApp.Model.AutoComplete;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace GuestMobileApp.Manager
{
	/// <summary>
	/// The same key string names both the stored device value and the remote setting, so renaming a
	/// key here moves where existing values are looked up.
	/// </summary>
	public static class SettingsManager
	{
		public static RemoteBoolSetting LastNotificationStatus = new RemoteBoolSetting("lastNotificationStatus");
		public static RemoteBoolSetting Installed = new RemoteBoolSetting("installed");
		public static RemoteBoolSetting CompletedInitialSetup = new RemoteBoolSetting("completedInitialSetup");
		public static RemoteBoolSetting MySizesEnabled = new RemoteBoolSetting("mySizesEnabled");
		public static RemoteStringSetting HardLocationAuthorizationStatus = new RemoteStringSetting("hardLocationAuthorizationStatus");
		public static RemoteBoolSetting PromptedForContactDetailsOnProductDetail = new RemoteBoolSetting("promptedForContactDetailsOnProductDetail");
		public static RemoteBoolSetting PromptedForNotificationsOnProductDetail = new RemoteBoolSetting("promptedForNotificationsOnProductDetail");
		public static RemoteBoolSetting PromptedForLoginOnReservationAsExistingGuest = new RemoteBoolSetting("promptedForLoginOnReservationAsExistingGuest");
		public static RemoteBoolSetting RegisteredForRemoteNotifications = new RemoteBoolSetting("registeredForRemoteNotifications");

		public static RemoteBoolSetting ViewIntroEnableNotifications = new RemoteBoolSetting("viewIntroEnableNotifications");
		public static RemoteBoolSetting ViewedFirstReservationMessage = new RemoteBoolSetting("viewedFirstReservationMessage");

		public static RemoteStringSetting LastStoreSearchMethod = new RemoteStringSetting("lastStoreSearchMethod");
		public static RemoteObjectSetting<LocationSuggestion> LastStoreSearch = new RemoteObjectSetting<LocationSuggestion>("lastStoreSearch");
		public static LocalObjectSetting<List<AutoCompleteRecentSearch>> RecentSearches = new LocalObjectSetting<List<AutoCompleteRecentSearch>>("recentSearches");

		public static RemoteEnumSetting<Gender> HomeGender = new RemoteEnumSetting<Gender>("homeGender");

		[Obsolete("This field is deprecated, please use HomeGender instead")]
		public static RemoteStringSetting HomeSuperDepartmentGender = new RemoteStringSetting("homeSuperDepartmentGender");

		[Obsolete("This field is deprecated, please use HomeGender instead")]
		public static RemoteStringSetting HomeCarouselGender = new RemoteStringSetting("homeCarouselGender");

		public static RemoteBoolSetting PromptedForNotificationsDetailsOnProductDetail = new RemoteBoolSetting("promptedForNotificationsDetailsOnProductDetail");
		public static RemoteBoolSetting PromptedForLocationServices = new RemoteBoolSetting("promptedForLocationServices");

		public static RemoteBoolSetting ShouldSeeLoginPolicy = new RemoteBoolSetting("shouldSeeLoginPolicy");

		public static RemoteIntSetting MigrationVersion = new RemoteIntSetting("migrationVersion");
	}

	public class Setting
	{
		#region Private properties

		protected string key;
		/// <summary>
		/// This is resolved from Context when each Setting is constructed, so IStorageManager must
		/// already be registered before the static fields of SettingsManager are first touched.
		/// </summary>
		protected IStorageManager storageManager = Context.Resolve<IStorageManager>();

		#endregion

		#region Initialization

		public Setting(string key)
		{
			this.key = key;
		}

		#endregion

		#region Private methods

		/// <summary>
		/// Lowercases only the first character and keeps the rest as is, so "HomeGender" gives
		/// "homeGender" and "X" gives "x"; null, empty or whitespace input returns an empty string.
		/// </summary>
		protected string LowercasePropertyName(string propertyName)
		{
			if (string.IsNullOrWhiteSpace(propertyName))
			{
				return "";
			}
			var firstLetter = propertyName.Substring(0, 1);
			firstLetter = firstLetter.ToLower();
			if (propertyName.Length == 1)
			{
				return firstLetter;
			}
			else
			{
				return firstLetter + propertyName.Substring(1, propertyName.Length - 1);
			}
		}

		/// <summary>
		/// The default text form is ToString, so a bool true is sent as "True" and a null value as
		/// null; the object settings override this with JSON.
		/// </summary>
		protected virtual string SerializeValue(object value)
		{
			return value?.ToString();
		}

		#endregion
	}

	public abstract class AbstractLocalSetting<T> : Setting
	{
		#region Public methods

		public abstract T Get();

		public abstract void Set(T value);

		#endregion

		#region Initialization

		protected AbstractLocalSetting(string key) : base(key)
		{

		}

		#endregion
	}

	public abstract class AbstractRemoteSetting<T> : Setting
	{
		#region Abstract methods

		protected abstract void SetLocal(T value);

		protected abstract T GetLocal();

		#endregion

		#region Public methods

		/// <summary>
		/// This reads only the device copy, so a value changed on the server is not seen here until
		/// something writes it locally.
		/// </summary>
		public T Get()
		{
			return GetLocal();
		}

		/// <summary>
		/// The local write happens synchronously before the remote call starts. A Get right after
		/// Set sees the new value even while the returned task is still pending or the remote call
		/// fails.
		/// </summary>
		public Task Set(T value)
		{
			SetLocal(value);
			return SetRemote(value);
		}

		public async Task SetAsync(T value)
		{
			await Set(value);
		}

		/// <summary>
		/// If no guest is returned, nothing is sent and the local value stays. On a failure
		/// response the callback only logs, and the local value is not rolled back.
		/// </summary>
		private async Task SetRemote(T value)
		{
			var prefManager = Context.Resolve<PreferenceManager>();
			var settingService = Context.Resolve<SettingService>();

			var guest = await prefManager.GetGuestAsync();

			if (guest != null)
			{
				await settingService.SetSetting(guest, key, SerializeValue(value), null, response =>
				{
					// The message joins the runtime type name and the key, for example "Error
					// setting System.Boolean mySizesEnabled". A null value leaves the type part
					// empty.
					EventLogger.LogEvent("Error setting " + value?.GetType().ToString() + " " + key, null);
				});
			}
		}

		#endregion

		#region Initialization

		protected AbstractRemoteSetting(string key) : base(key)
		{
		}

		#endregion
	}

	public class RemoteStringSetting : AbstractRemoteSetting<string>
	{
		#region Public methods

		protected override string GetLocal()
		{
			return storageManager.StringForKey(key);
		}

		protected override void SetLocal(string value)
		{
			storageManager.SetValue(value, key);
		}

		#endregion

		#region Initialization

		public RemoteStringSetting(string key) : base(key)
		{
		}

		#endregion
	}

	public class RemoteIntSetting : AbstractRemoteSetting<int>
	{
		#region Public methods

		protected override int GetLocal()
		{
			return storageManager.IntForKey(key);
		}

		protected override void SetLocal(int value)
		{
			storageManager.SetInt(value, key);
		}

		#endregion

		#region Initialization

		public RemoteIntSetting(string key) : base(key)
		{
		}

		#endregion
	}

	public class RemoteBoolSetting : AbstractRemoteSetting<bool>
	{
		#region Public methods

		protected override bool GetLocal()
		{
			return storageManager.BoolForKey(key);
		}

		protected override void SetLocal(bool value)
		{
			storageManager.SetBool(value, key);
		}

		#endregion

		#region Initialization

		public RemoteBoolSetting(string key) : base(key)
		{
		}

		#endregion
	}

	public class RemoteObjectSetting<T> : AbstractRemoteSetting<T>
	{
		#region Public methods

		protected override T GetLocal()
		{
			return storageManager.ObjectForKey<T>(key);
		}

		protected override void SetLocal(T value)
		{
			storageManager.SetObject(value, key);
		}

		/// <summary>
		/// The value is serialized as JSON so the server receives the object's data rather than the
		/// type name that ToString would give.
		/// </summary>
		protected override string SerializeValue(object value)
		{
			return JsonConvert.SerializeObject(value);
		}

		#endregion

		#region Initialization

		public RemoteObjectSetting(string key) : base(key)
		{
		}

		#endregion
	}

	/// <summary>
	/// This is device-only storage: Set writes through SetObject synchronously and never contacts
	/// SettingService.
	/// </summary>
	public class LocalObjectSetting<T> : AbstractLocalSetting<T>
	{
		#region Public methods

		public override T Get()
		{
			return storageManager.ObjectForKey<T>(key);
		}

		public override void Set(T value)
		{
			storageManager.SetObject(value, key);
		}

		protected override string SerializeValue(object value)
		{
			return JsonConvert.SerializeObject(value);
		}

		#endregion

		#region Initialization

		public LocalObjectSetting(string key) : base(key)
		{
		}

		#endregion
	}

	/// <summary>
	/// The struct constraint does not force an enum, and Enum.TryParse throws ArgumentException at
	/// runtime if T is not an enum type.
	/// </summary>
	public class RemoteEnumSetting<T> : AbstractRemoteSetting<T> where T : struct
	{
		#region Public methods

		/// <summary>
		/// A missing or unparsable stored string falls back to default(T), the enum value 0.
		/// Enum.TryParse also accepts a numeric string such as "1".
		/// </summary>
		protected override T GetLocal()
		{
			T value;
			if (!Enum.TryParse(storageManager.StringForKey(key), out value))
			{
				return default(T);
			}

			return value;
		}

		protected override void SetLocal(T value)
		{
			// The enum's name is stored, which is the same text the inherited ToString-based
			// SerializeValue sends remotely, so the local and remote forms match.
			storageManager.SetValue(value.ToString(), key);
		}

		#endregion

		#region Initialization

		public RemoteEnumSetting(string key) : base(key)
		{
		}

		#endregion
	}
}
