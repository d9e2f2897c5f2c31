/*
 * Builds screen-reader text: it trims long help text at word boundaries and joins a label, role
 * and help into one comma-separated readout.
 */
using System;
using System.Collections.Generic;
using GuestMobileApp.Model;

namespace GuestMobileApp.Util
{
	public static class AccessibilityUtil    
	{
		public static string ShortHelpText(this string text, int length, string suffix = null)
		{
			if (string.IsNullOrWhiteSpace(text))
			{
				return "";
			}
			else if(text.Length <= length) 
			{
				return text;
			
			}else{
			
			List<string> words = new List<string>();
			var split = text.Split(' ');
			var i = 0;
			// Adds whole words until the joined text reaches length, so the result can run past
			// it. For example, "Tap here to open" with length 6 stops at "Tap here".
			while (string.Join(" ", words).Length < length)
			{
				words.Add(split[i]);
				i++;
			}
			var result = string.Join(" ", words) ?? "";
			return suffix == null? result : result + suffix;
			} 
		}

		public static string CreateAutomationReadout(string text, string helpText, RoleType role = RoleType.Undefined, string name = null)
		{
			string accessibilityString = string.Empty;

			// Value-string, ex. "2"
			accessibilityString += text;
			if (!string.IsNullOrEmpty(name))
			{
				// A non-empty name replaces text instead of being added to it. Role and help text
				// then follow as comma-separated parts.
				accessibilityString = name;
			}
			
			accessibilityString += role == RoleType.Undefined ? "" : ", " + role.ToString();

			// Help-string ex. "1 for 0.50, 4 for 1.00..."
			accessibilityString += String.IsNullOrEmpty(helpText) ? "" : ", " + helpText;

			return accessibilityString;
		}
	}
}
