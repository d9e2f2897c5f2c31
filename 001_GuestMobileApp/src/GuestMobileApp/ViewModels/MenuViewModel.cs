/*
 * Holds menu options for binding, plus a busy flag. MenuOption supplies each row's text, command
 * and screen-reader name.
 */
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace GuestMobileApp.ViewModels
{
	public class MenuViewModel : BaseViewModel
	{
		private ObservableCollection<MenuOption> options;

		public ObservableCollection<MenuOption> Options
		{
			get => options;
			set
			{
				// OptionCommands is rebuilt only when a different collection is assigned. Adding
				// items to the existing collection leaves it unchanged.
				if (SetProperty(ref options, value))
				{
					var collection = new Collection<Command>();
					foreach (var option in value)
					{
						if (option.Command != null)
						{
							collection.Add(option.Command);
						}
					}
					OptionCommands = collection;
				}
			}
		}

		private Collection<Command> optionCommands;
		public Collection<Command> OptionCommands
		{
			get => optionCommands;
			set
			{
				SetProperty(ref optionCommands, value);
			}
		}

		private Boolean isBusy;
		public Boolean IsBusy
		{
			get => isBusy;
			set
			{
				if (SetProperty(ref isBusy, value))
				{
					// A change in busy state makes each stored command re-query CanExecute.
					foreach (var command in OptionCommands)
					{
						command.ChangeCanExecute();
					}
				}
			}
		}
		public MenuViewModel()
		{
			// Assigned through the setter so that OptionCommands is never null when IsBusy
			// iterates it.
			Options = new ObservableCollection<MenuOption>();
		}
	}

	public class MenuOption
	{
		public String Title { get; set; }

		public String Details { get; set; }

		/// <summary>
		/// For example, Title "Apply Today" gives "Apply Today, " followed by the details and ",
		/// button".
		/// </summary>
		public String AccessibleName => Title + ", " + Details + ", button";
		public Command Command { get; set; }
	}
}
