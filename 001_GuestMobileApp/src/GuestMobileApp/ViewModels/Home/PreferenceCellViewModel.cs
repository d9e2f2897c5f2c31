/*
 * Binds one guest preference: a chosen value from PreferenceType.Values and an on/off state. The
 * constructor seeds both backing fields straight from GuestPreferenceManager, bypassing the
 * setters so nothing is sent to the server. Each setter sends its change on a background task and
 * writes the backing field only in the success callback. Both callbacks raise PropertyChanged, so
 * after a failure the bound control reads back the unchanged value.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using GuestMobileApp.Configuration;
using GuestMobileApp.Manager;
using GuestMobileApp.Model;
using GuestMobileApp.Net;

namespace GuestMobileApp.ViewModels.Home
{
    public class PreferenceCellViewModel:BaseViewModel
    {
        public PreferenceCellViewModel(PreferenceType preferenceType)
        {
            PreferenceType = preferenceType;
            // Picks the entry whose Id equals the Id of the first stored preference for this type.
            // If Values is null or no Id matches, the selection starts as null. Field initializers
            // run before this constructor body, so guestPreferenceManager is already resolved
            // here.
            selectedPreference = PreferenceType.Values?.FirstOrDefault(p => p.Id == guestPreferenceManager.GetPreference(this.PreferenceType)?.FirstOrDefault()?.Id);
            preferenceEnabled = guestPreferenceManager.IsPreferenceEnabled(PreferenceType.Name);
        }

        public PreferenceType PreferenceType { get; set; }

        private readonly GuestPreferenceManager guestPreferenceManager = Context.Resolve<GuestPreferenceManager>();
        private readonly PreferenceManager preferenceManager = Context.Resolve<PreferenceManager>();

        private Preference selectedPreference;

        /// <summary>
        /// Gets or sets the selected preference.
        /// </summary>
        /// <value>The selected preference.</value>
        public Preference SelectedPreference
        {
            get { return selectedPreference; }
            set
            {
                // The task is discarded, so the setter returns before the server answers. The
                // getter keeps returning the old value until the success callback runs.
                var ignore = Task.Run(async () =>
                {
                    // Choosing the value that is already selected sends nothing.
                    if (this.selectedPreference != value)
                    {
                        var guest = await preferenceManager.GetGuestAsync();

                        guestPreferenceManager.SetPreference(guest, value.Type, value.Value,
                            response =>
                            {
                                selectedPreference = value;
                                OnPropertyChanged("SelectedPreference");
                            },
                            response =>
                            {
                                // Raising the change without updating the field makes the binding
                                // read the previous selection again, which reverts the pick in the
                                // view.
                                OnPropertyChanged("SelectedPreference");
                                response.DefaultErrorHandling();
                            }
                            ).ForgetOrThrow();
                    }
                });
            }
        }

        private bool preferenceEnabled;

        /// <summary>
        /// Gets or sets whether the preference is enabled.
        /// </summary>
        /// <value>The preference enabled.</value>
        public bool PreferenceEnabled
        {
            get { return preferenceEnabled; }
            set
            {
                var ignore = Task.Run(async () =>
                {
                    if (preferenceEnabled != value)
                    {
                        var guest = await preferenceManager.GetGuestAsync();

                        // The new value decides which call runs: true enables this PreferenceType
                        // for the guest and false disables it. Both calls update the field only on
                        // success, just as SelectedPreference does.
                        if (value == true)
                        {
                            guestPreferenceManager.EnablePreference(guest, PreferenceType,
                                response =>
                                {
                                    preferenceEnabled = value;
                                    OnPropertyChanged("PreferenceEnabled");
                                },
                                response =>
                                {
                                    OnPropertyChanged("PreferenceEnabled");
                                    response.DefaultErrorHandling();
                                }
                            ).ForgetOrThrow();
                        }
                        else
                        {
                            guestPreferenceManager.DisablePreference(guest, PreferenceType,
                                response =>
                                {
                                    preferenceEnabled = value;
                                    OnPropertyChanged("PreferenceEnabled");
                                },
                                response =>
                                {
                                    OnPropertyChanged("PreferenceEnabled");
                                    response.DefaultErrorHandling();
                                }
                            ).ForgetOrThrow();
                        }
                    }
                });
            }
        }

    }
}
