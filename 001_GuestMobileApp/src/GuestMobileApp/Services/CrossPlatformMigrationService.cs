using System;
using GuestMobileApp.Manager;

namespace GuestMobileApp.Services
{
    /// <summary>
    /// Migrations shared by every platform.
    /// </summary>
    public class CrossPlatformMigrationService
    {
        /// <summary>
        /// The home page once kept a gender for its departments and one for its carousel; both now follow HomeGender.
        /// </summary>
        public void HomeGenderUpdates()
        {
            var legacyGender = SettingsManager.HomeSuperDepartmentGender.Get() ?? SettingsManager.HomeCarouselGender.Get();
            if (Enum.TryParse(legacyGender, true, out Gender gender))
            {
                SettingsManager.HomeGender.Set(gender);
            }
        }
    }
}
