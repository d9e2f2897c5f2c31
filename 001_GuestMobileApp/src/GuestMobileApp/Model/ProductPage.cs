/*
 * Product page that also reports which genders have results, built from AvailableGenders.
 */
using System.Collections.Generic;
using System.Linq;
using AlphaChiTech.Virtualization;
using GuestMobileApp.Manager;

namespace GuestMobileApp.Model
{
    public class ProductPage<T> : Page<T>
    {
        /// <summary>
        /// Distinct genders, or null when AvailableGenders is null.
        /// </summary>
        public List<Gender> Genders => AvailableGenders?.Select(ga => ga.Gender).Distinct().ToList();
        public List<GenderAvailablility> AvailableGenders { get; set; }

        /// <summary>
        /// Returns the first entry for the gender, or null when none matches or the list is null.
        /// </summary>
        public GenderAvailablility GetGenderAvailability(Gender gender)
        {
            return AvailableGenders?.FirstOrDefault(ga => ga.Gender == gender);
        }
    }
}
