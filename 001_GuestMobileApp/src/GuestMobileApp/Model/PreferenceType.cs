/*
 * Describes one kind of preference with its label, weight, category and widget; Values lists the
 * selectable Preference entries and may be absent from the JSON.
 */
using Newtonsoft.Json;

namespace GuestMobileApp.Model
{
    public class PreferenceType
    {
        public string Name { get; set; }
        public string Label { get; set; }
        public int Weight { get; set; }
        public string Category { get; set; }
        public string Description { get; set; }
        public string Widget { get; set; }

        [JsonProperty(Required = Required.Default)]
        public Preference[] Values { get; set; }
    }
}
