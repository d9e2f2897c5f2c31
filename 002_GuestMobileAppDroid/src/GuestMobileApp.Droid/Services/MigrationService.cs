/*
 * Android migration runner that upgrades stored data when the app build number rises.
 * PerformMigrations reads the stored migration build, or GetInitialMigrationBuild when none is
 * stored. It then invokes by reflection each method named by GetMethodNames for that build and
 * records each method's version after it runs. Finally it stores the current build. Migration
 * methods run only while a "guest" entry exists in the default shared preferences.
 */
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
            // With a stored guest, the starting build is 60. Without one, it is the current build,
            // and PerformMigrations then finds nothing pending.
            if (GuestExists())
            {
                return 60;
            }
            else
            {
                // AppInfo.BuildString must be numeric, or int.Parse throws.
                return int.Parse(AppInfo.BuildString);
            }
        }
        public override void PerformMigrations()
        {
            var migrationBuild = SettingsManager.MigrationVersion.Get();
            // A stored 0 means no migration build has been saved yet.
            if (migrationBuild == 0)
                migrationBuild = GetInitialMigrationBuild();

            // With 60 stored and a current build of 90, the methods for 60 are fetched and run;
            // with 90 stored and build 90, nothing happens.
            if (migrationBuild < int.Parse(AppInfo.BuildString))
            {
                var methods = GetMethodNames(typeof(MigrationService), migrationBuild);

                foreach (var methodName in methods)
                {
                    // Checked before each method, so if a migration removes the guest entry, the
                    // remaining ones are skipped but the final build is still stored.
                    if (GuestExists())
                    {
                        // GetMethod finds public methods only and Invoke passes no arguments, so
                        // each migration must be public and parameterless. The stored version
                        // advances after each method, so an exception keeps the steps already
                        // recorded.
                        typeof(MigrationService).GetMethod(methodName).Invoke(this, null);
                        SettingsManager.MigrationVersion.Set(GetUpgradeVersion(methodName));

                    }
                }
                // Stored even when no method ran, so the next launch starts from the current
                // build.
                SettingsManager.MigrationVersion.Set(int.Parse(AppInfo.BuildString));
            }
        }

        private bool GuestExists()
        {
            var key = "guest";
            var preferences = Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(Android.App.Application.Context);
            return preferences.Contains(key);
        }

        /// <summary>
        /// Moves the guest data from the legacy keychain into the resolved IKeychain under the same
        /// key, but only when both the data and its IV preference exist. A read failure deletes
        /// both legacy entries, logs, and returns without writing.
        /// </summary>
        public void UpdateTo86()
        {
            var key = "guest";
            var ivKey = "guest-IV";
            var legacyKeychain = new GuestMobileApp.Droid.LocalSettings.LegacyKeychain();
            var keychain = Context.Resolve<IKeychain>();

            //Save off the info before we clear it
            var preferences = Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(Android.App.Application.Context);
            if (preferences.Contains(ivKey) && preferences.Contains(key))
            {
                byte[] guestData = null;

                try
                {
                    guestData = legacyKeychain.ReadSecureData(key);
                }
                catch (Exception)
                {
                    legacyKeychain.DeleteSecureData(key);
                    legacyKeychain.DeleteSecureData(ivKey);

                    EventLogger.LogEvent("UpdateTo86 keychain error caught. Deleted old keys.");
                    return; // log the error and move on.
                }

                // After the write, only the IV entry is deleted from the legacy store.
                keychain.WriteSecureData(key, guestData);
                legacyKeychain.DeleteSecureData(ivKey);
            }
        }

        /// <summary>
        /// Delegates to the shared cross-platform migration's HomeGenderUpdates.
        /// </summary>
        public void UpdateTo90()
        {
            var migrationService = new CrossPlatformMigrationService();
            migrationService.HomeGenderUpdates();
        }
    }
}
