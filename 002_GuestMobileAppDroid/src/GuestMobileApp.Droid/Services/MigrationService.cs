using System;
using System.Reflection;
using GuestMobileApp.Configuration;
using GuestMobileApp.LocalSettings;
using GuestMobileApp.Manager;
using GuestMobileApp.Services;
using GuestMobileApp.Util;
using Xamarin.Essentials;

namespace GuestMobileApp.Droid.Services
{
    public class MigrationService : AbstractMigrationService
    {
        DisplayInfo displayInfo = DeviceDisplay.MainDisplayInfo;
        public override int GetInitialMigrationBuild()
        {
            if (GuestExists())
            {
                return 60;
            }
            else
            {
                return int.Parse(AppInfo.BuildString);
            }
        }
        public override void PerformMigrations()
        {
            var currentMigGuestVersion = SettingsManager.MigrationVersion.Get();
            if (currentMigGuestVersion == 0)
                currentMigGuestVersion = GetInitialMigrationBuild();

            if (currentMigGuestVersion < int.Parse(AppInfo.BuildString))
            {
                var methods = GetMethodNames(typeof(MigrationService), currentMigGuestVersion);

                foreach (var mn in methods)
                {
                    if (GuestExists())
                    {
                        typeof(MigrationService).GetMethod(mn).Invoke(this, null);
                        SettingsManager.MigrationVersion.Set(GetUpgradeVersion(mn));

                    }
                }
                SettingsManager.MigrationVersion.Set(int.Parse(AppInfo.BuildString));
            }
        }

        private bool GuestExists()
        {
            var key = "guest";
            var password = Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(Android.App.Application.Context);
            return password.Contains(key);
        }

        public void UpdateTo86()
        {
            var key = "guest";
            var key_iv = "guest-IV";
            var legacyKeychain = new GuestMobileApp.Droid.LocalSettings.LegacyKeychain();
            var keychain = Context.Resolve<IKeychain>();

            //Save off the info before we clear it
            var password = Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(Android.App.Application.Context);
            if (password.Contains(key_iv) && password.Contains(key))
            {
                var guest = password.GetString(key, null);
                byte[] iv = null;

                try
                {
                    iv = legacyKeychain.ReadSecureData(key);
                }
                catch (Exception)
                {
                    legacyKeychain.DeleteSecureData(key);
                    legacyKeychain.DeleteSecureData(key_iv);

                    EventLogger.LogEvent("UpdateTo86 keychain error caught. Deleted old keys.");
                    return; // log the error and move on.
                }

                keychain.WriteSecureData(key, iv);
                legacyKeychain.DeleteSecureData(key_iv);
            }
        }

        public void UpdateTo90()
        {
            var migrationService = new CrossPlatformMigrationService();
            migrationService.HomeGenderUpdates();
        }
    }
}
