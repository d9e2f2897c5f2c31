/*
 * Formats a ten-character number such as 5551234567 as (555) 123-4567. Any other value, null
 * included, is returned unchanged.
 */
namespace GuestMobileApp.Util
{
	public static class FormatPhoneUtil
	{
		public static string FormatPhone(string num)
		{
			if (num?.Length == 10)
            {
                return $"({num.Substring(0, 3)}) {num.Substring(3, 3)}-{num.Substring(6)}";
            }
			return num;
		}
	}
}
