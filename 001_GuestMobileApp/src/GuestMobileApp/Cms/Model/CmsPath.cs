/*
 * Holds a promotion's path alias, which Promotion.ReportingParams reports.
 */
namespace GuestMobileApp.Cms.Model
{
	public class CmsPath
	{
		public string Alias
		{
			get;
			set;
		}
	}
}
