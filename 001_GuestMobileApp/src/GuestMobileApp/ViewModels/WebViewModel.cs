/*
 * Holds one URL for a web view and notifies bindings when it changes.
 */
using System;
namespace GuestMobileApp.ViewModels
{
	public class WebViewModel : BaseViewModel
	{
		private String url;

		public WebViewModel(string url)
		{
			Url = url;
		}

		public String Url
		{
			get => url;
			set
			{
				SetProperty(ref url, value);
			}
		}
	}
}
