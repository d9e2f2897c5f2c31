/*
 * Pairs a Gender value with a result count and builds the search button text for it, while
 * GenderConverter reads the Gender from a JSON string, case-insensitively, and falls back to
 * Undefined.
 */
using System;
using GuestMobileApp.Manager;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GuestMobileApp.Model
{
    public class GenderAvailablility
    {
        public long Count { get; set; }

        public string ButtonLabel
        {
            get
            {
                // A gender name ending in s gets a bare apostrophe and any other name gets 's,
                // with the count in parentheses after it, e.g. "(12)".
                if (Gender.ToString().EndsWith("s", StringComparison.CurrentCulture))
                {
                    return $"Search {Gender}' ({Count})";
                }

                return $"Search {Gender}'s ({Count})";
            }
        }

        [JsonConverter(typeof(GenderConverter))]
        public Gender Gender { get; set; }
    }

    public class GenderConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return typeof(Gender) == objectType;
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Any failure here, such as an unknown name or a token that is not a string, yields
            // Gender.Undefined instead of breaking deserialization.
            try
            {
                var name = JToken.Load(reader).Value<string>();
                return Enum.Parse(typeof(Gender), name, true);
            }
            catch (Exception)
            {
                return Gender.Undefined;
            }
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotImplementedException();
        }
    }
}
