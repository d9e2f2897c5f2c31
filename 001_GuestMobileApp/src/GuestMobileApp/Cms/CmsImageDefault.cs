/*
 * Marks a CmsImage property with the fallback image source to use when no image could be cached.
 */
using System;
namespace GuestMobileApp.Cms
{
	[AttributeUsage(AttributeTargets.Property)]
	public class CmsImageDefault: Attribute
	{
		public string Source { get; private set; }

		public CmsImageDefault(string source){
			Source = source;
		}
	}
}
