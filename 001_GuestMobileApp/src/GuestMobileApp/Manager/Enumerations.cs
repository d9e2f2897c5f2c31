using Xamarin.Forms;

namespace GuestMobileApp.Manager
{
	/// <summary>
	/// Numbers are set explicitly, so reordering members does not change them.
	/// </summary>
	public enum Gender
	{
		Women      = 0,
		Men        = 1,
		Boys       = 2,
		Girls      = 3,
		Dept50     = 4,
		Undefined  = 5	// This is not ideal, but we can't default to women as it will influence the gender preference (which is not being shown on the preference screen).
                        // If the gender preference changes to a vertical picker, then we can remove this option.
	}
}
