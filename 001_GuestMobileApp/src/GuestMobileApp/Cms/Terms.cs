/*
 * Holds a single name, set through the constructor or the property.
 */
namespace GuestMobileApp.Cms
{
	public class Term
	{
		public Term()
		{
		}

		public Term(string name)
		{
			Name = name;
		}

		public string Name { get; set; }
	}
}
