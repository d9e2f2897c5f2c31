/*
 * String helpers. UrlPathEquals compares only the host and path of two absolute URLs, ordinally,
 * so differences in scheme or query are ignored. ToPrettyString spaces out words, turning
 * "HomeRefresh" into "Home Refresh".
 */
using System;

namespace GuestMobileApp.Util
{
	public static class StringExtensions
	{
		public static bool UrlPathEquals(this string url, string otherUrl)
		{
			Uri uri;
			Uri uri2;

			return Uri.TryCreate(url, UriKind.Absolute, out uri)
					&& Uri.TryCreate(otherUrl, UriKind.Absolute, out uri2)
					&& Uri.Compare(uri, uri2, UriComponents.Host | UriComponents.Path, UriFormat.SafeUnescaped, StringComparison.Ordinal) == 0;
		}

		public static string ToPrettyString(this object value)
		{
			return System.Text.RegularExpressions.Regex.Replace(
										 value.ToString(), "(\\B[A-Z])", " $1");
		}
	}
}
