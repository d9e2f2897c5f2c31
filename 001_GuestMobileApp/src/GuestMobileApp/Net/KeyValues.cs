/*
 * Holds query parameters where each name can carry several values, and builds a URL query string
 * from them. Set replaces a name's values and Add appends to them, converting each value with
 * ToString; both return the same instance so calls can be chained.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GuestMobileApp.Net
{
	/// <summary>
	/// A collection of parameter names with multiple values each.
	/// Use this building HTTP query strings
	/// </summary>
	public class KeyValues : Dictionary <string, List<string>>
	{
		public string Query
		{
			get
			{
				// Keys are URL-encoded and a key's values are joined by commas; for example "size"
				// with "S" and "M" plus "store" with "12" gives "size=S,M&store=12", with pairs in
				// the dictionary's enumeration order.
				if (Count == 0)
				{
					return "";
				}
				List<string> parameters = new List<string> ();
				foreach (string key in Keys)
				{
					string encodedKey = System.Net.WebUtility.UrlEncode (key);
					
					List<string> encodedValues = new List<string> ();
					foreach (string value in this [key])
					{
						// Each value is encoded on its own, so a comma inside a value becomes
						// "%2C" and cannot be confused with the separator.
						encodedValues.Add (System.Net.WebUtility.UrlEncode(value));
					}
					var queryItem = encodedKey + "=" + String.Join("," , encodedValues);
					parameters.Add (queryItem);
				}
				return String.Join ("&", parameters);
			}
		}

		/// <summary>
		/// Replaces any values already stored under the name; each entry is converted with
		/// ToString.
		/// </summary>
		public KeyValues Set (string name, IEnumerable<object> values)
		{
			var stringValues = new List<string>();
			foreach (object entry in values)
			{
				stringValues.Add(entry.ToString ());
			}
			this [name] = stringValues;
			return this;
		}

		public KeyValues Set (string name, IEnumerable<string> values)
		{
			var stringValues = new List<string> ();
			foreach (string entry in values)
			{
				stringValues.Add (entry);
			}
			this [name] = stringValues;
			return this;
		}

		public KeyValues Set (string name, params object[] values)
		{
			var stringValues = new List<string>();
			foreach (object entry in values)
			{
				stringValues.Add(entry.ToString ());
			}
			this [name] = stringValues;
			return this;
		}

		/// <summary>
		/// Appends to an existing list rather than replacing it, so repeated Add calls on one name
		/// build up several values; a new name is created through Set.
		/// </summary>
		public KeyValues Add (string name, params object[] values)
		{
			if (ContainsKey (name))
			{
				List<string> items = this [name];
				foreach (object item in values)
				{
					items.Add (item.ToString ());
				}
			}
			else
			{
				Set (name, values);
			}
			return this;
		}
	}
}
