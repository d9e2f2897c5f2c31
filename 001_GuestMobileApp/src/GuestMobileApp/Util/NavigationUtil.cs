/*
 * Finds pages anywhere in the app's navigation and pops back to them. FullModalStack lists the
 * main page followed by its modals. Find and Contains walk such a list, descending into the
 * current page's navigation stack of any tabbed or navigation page. NavigateTo uses both to pop
 * modals, and then pages inside a navigation page, until the target is on top. Every search starts
 * from Application.Current.MainPage, not from the INavigation it is called on.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace GuestMobileApp.Util
{
	public static partial class NavigationUtil
	{
		public static INavigation MainPageNavigation()
		{
			return Application.Current.MainPage.Navigation;
		}

		/// <summary>
		/// Returns true with the first T found, searching the main page and then each modal in
		/// order. If none is found, page is set to default(T).
		/// </summary>
		public static bool Find<T>(this INavigation navigation, out T page)
		{
            T modalPage = Find<T>(FullModalStack(navigation));

            if (modalPage != null)
            {
                page = modalPage;
                return true;
            }
            else
            {
                page = default(T);
            }
            return false;
		}

		public static bool Contains(this INavigation navigation, Page page)
		{
            return Contains(FullModalStack(navigation), page);
        }

		public static bool Contains(this Page pageToSearch, Page pageToFind)
		{
            return Contains(new List<Page>() { pageToSearch }, pageToFind);
        }

        public static bool Contains(List<Page> stack, Page page)
		{
			foreach (var pageInStack in stack)
            {
                // Only the selected tab's stack is searched, so a page in another tab is not
                // found.
                if (pageInStack is TabbedPage tabbed)
                {
                    if (Contains(new List<Page>(tabbed.CurrentPage.Navigation.NavigationStack), page))
                    {
                        return true;
                    }
                }
                if (pageInStack is NavigationPage navigationPage)
                {
                    if (Contains(new List<Page>(navigationPage.CurrentPage.Navigation.NavigationStack), page))
                    {
                        return true;
                    }
                }
                if (pageInStack == page)
                {
                    return true;
                }
            }

            return false;
        }

        public static T Find<T>(List<Page> stack)
        {
            foreach (var pageInStack in stack)
            {
                // Nested stacks are searched before the container itself is tested, so when both
                // are T, a match inside a tab or navigation page wins over its container.
                if (pageInStack is TabbedPage tabbed && Find<T>(new List<Page>(tabbed.CurrentPage.Navigation.NavigationStack)) is T inTab)
                {
                    return inTab;
                }
                if (pageInStack is NavigationPage navigationPage && Find<T>(new List<Page>(navigationPage.CurrentPage.Navigation.NavigationStack)) is T inNavigation)
                {
                    return inNavigation;
                }
                if (pageInStack is T found)
                {
                    return found;
                }
            }

            return default(T);
        }

		public static async Task NavigateTo(this INavigation navigation, Page page, bool animated = true)
		{
			var mainNavigation = MainPageNavigation();
			var stack = navigation.FullModalStack();
            // List.Reverse works in place, putting the topmost modal first and the main page last.
            stack.Reverse();

			// If the page is not found anywhere, navigation is left untouched.
			if (!Contains(stack, page))
			{
				return;
			}

            // Pops modals until the top entry contains the page. The Contains check above ensures
            // this stops before the list empties. For example, with [Main, A, B] and the page
            // inside A, B is popped once.
            while (stack.Count > 0)
			{
				if (stack.First().Contains(page))
				{
					break;
				}
				await mainNavigation.PopModalAsync(animated);
                stack.RemoveAt(0);
            }

			Page first = stack.First();
			if (first is NavigationPage navigationPage)
            {
				// Inside a navigation page, pops until the current page is or contains the target,
				// stopping at the root so the stack never empties.
				while (!navigationPage.CurrentPage.Contains(page) && navigationPage.Navigation.NavigationStack.Count > 1)
                {
					await navigationPage.Navigation.PopAsync();
                }
            }
		}

        public static List<Page> FullModalStack(this INavigation navigation)
        {
            List<Page> stack = new List<Page>();
            Page mainPage = Application.Current.MainPage;
            stack.Add(mainPage);

            // The modal stack is read from the main page's navigation, not from the navigation
            // argument.
            foreach (Page modal in mainPage.Navigation.ModalStack)
            {
                stack.Add(modal);
            }

            return stack;
        }
    }
}
