/*
 * Promotion summary from the promotions endpoint, plus reporting parameters derived from its
 * fields.
 */
using System.Collections.Generic;
using System.Linq;

namespace GuestMobileApp.Cms.Model
{
	public class Promotion
	{
		public long Id
		{
			get;
			set;
		}

		public string Url
		{
			get;
			set;
		}

		public CmsImage Image
		{
			get;
			set;
		}

		public string Title
		{
			get;
			set;
		}

		public string StartDate
		{
			get;
			set;
		}

		public string EndDate
		{
			get;
			set;
		}

		public string ShortName
		{
			get;
			set;
		}

		public CmsPath Path
		{
			get;
			set;
		}

		public List<long> PromotionServiceIds
		{
			get;
			set;
		}

		public Dictionary<string, object> ReportingParams
		{
			get
			{
				// Built fresh on each read. Service ids 3 and 7 become "3, 7", a null list gives
				// an empty string, a missing Path gives a null alias, and ShortName takes
				// precedence over Title.
				return new Dictionary<string, object>
				{
					{ "promotion_id", Id },
					{ "promotion_service_ids", string.Join(", ", PromotionServiceIds ?? new List<long>()) },
					{ "promotion_path", Path?.Alias},
					{ "promotion_title", ShortName ?? Title }
				};
			}
		}
	}
}
