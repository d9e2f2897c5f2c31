/*
 * Supplies the current time as a DateTimeOffset and as a long.
 */
using System;

namespace GuestMobileApp.Util
{
	public interface IDateUtil
	{
		DateTimeOffset Now { get; }
		long CurrentTimeMillis { get; }
	}
}
