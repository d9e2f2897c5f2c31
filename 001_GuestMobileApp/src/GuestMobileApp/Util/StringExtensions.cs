using System;

namespace GuestMobileApp.Util
{
	public static class StringExtensions
	{
		public static bool UrlPathEquals(this string str, string str2)
		{
			Uri uri;
			Uri uri2;

			return Uri.TryCreate(str, UriKind.Absolute, out uri)
					&& Uri.TryCreate(str2, UriKind.Absolute, out uri2)
					&& Uri.Compare(uri, uri2, UriComponents.Host | UriComponents.Path, UriFormat.SafeUnescaped, StringComparison.Ordinal) == 0;
		}

		public static string ToPrettyString(this object o)
		{
			return System.Text.RegularExpressions.Regex.Replace(
										 o.ToString(), "(\\B[A-Z])", " $1");
		}
	}
}
