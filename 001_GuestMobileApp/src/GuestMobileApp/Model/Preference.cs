using System;
using System.Collections.Generic;

namespace GuestMobileApp.Model
{
    /// <summary>
    /// Identity is Id alone. Two preferences with equal Id are equal whatever their other fields,
    /// and the hash code follows Id.
    /// </summary>
    public class Preference : IEquatable<Preference>, IComparable<Preference>
    {
        public int Id { get; set; }
        public string Type { get; set; }
        public string Category { get; set; }
        public string Value { get; set; }
        public string Label { get; set; }
        public bool On { get; set; }
        public string Uri { get; set; }
        public int Weight { get; set; }

        /// <summary>
        /// Returns Value, which may be null.
        /// </summary>
        public override string ToString()
        {
            return Value;
        }

        public override bool Equals(object obj)
        {
            // If the references are the same, then they are definitely equal:
            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // The references are not the same, so other is either null or of a different type:
            var other = obj as Preference;
            return !ReferenceEquals(other, null) && Equals(Id, other.Id);
        }

        public bool Equals(Preference other)
        {
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // If they're not the same, then other is either null or of a different type:
            if (ReferenceEquals(other, null))
            {
                return false;
            }

            // The references are not the same, so compare using logic that pertains to the contained fields:
            return Equals(Id, other.Id);
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        /// <summary>
        /// Orders by Weight only, so equal weights compare as 0 even for different Ids; a null
        /// other throws.
        /// </summary>
        public int CompareTo(Preference other)
        {
            return Weight.CompareTo(other.Weight);
        }
    }

    public static class PreferenceResourcesExtension
    {
        /// <summary>
        /// Builds a new Resources and leaves the source unchanged; its links are not copied. A null
        /// argument skips that filter, and matches are ordinal and case-sensitive.
        /// </summary>
        public static Resources<Preference> Filter(this Resources<Preference> resources, string type = null, string category = null)
        {
            var list = new List<Preference>(resources.Content);

            if (type != null)
            {
                list = list.FindAll(pref => pref.Type == type);
            }

            if (category != null)
            {
                list = list.FindAll(pref => pref.Category == category);
            }

            return new Resources<Preference>() { Content = list };
        }

        /// <summary>
        /// Same rules as the Resources overload; it returns a new list even when no filter is
        /// given.
        /// </summary>
        public static List<Preference> Filter(this List<Preference> preferences, string type = null, string category = null)
        {
            var list = new List<Preference>(preferences);

            if (type != null)
            {
                list = list.FindAll(pref => pref.Type == type);
            }

            if (category != null)
            {
                list = list.FindAll(pref => pref.Category == category);
            }

            return list;
        }
    }
}
