/*
 * Drives the product filters modal. It requests filter definitions for the current search, marks
 * the values that search already contains, and shows the selected tab's values flattened through
 * ProcessedValues. Each tap updates the search held by ProductSearchViewModel and then requests
 * the filters again after a short debounce, so tab labels and values follow the new search. The
 * makingRequest flag makes a tab switch during a request wait for the response, and hasChanges
 * decides whether closing sends a product refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GuestMobileApp.Api;
using GuestMobileApp.Configuration;
using GuestMobileApp.Manager;
using GuestMobileApp.Model;
using GuestMobileApp.Net;
using Xamarin.Forms;

namespace GuestMobileApp.ViewModels.ProductBrowse
{
	public class ProductFiltersViewModel : FilterSelectionViewModel<ProductFilter, string>
	{
		public Page Page { get; set; }

		public Command ReloadCommand { get; private set; }
		public Command OnSelection { get; private set; }

		public SearchNoticeViewModel SearchNotice { get { return ProductSearchViewModel.SearchNoticeViewModel; } }
		public bool ShowCountOnSearchNotice { get { return false; } }

		public Gender Gender { get; set; }
		public Command<Gender> SelectedGenderCommand { get; set; }

		public bool IsLoadingNetwork
		{
			get
			{
				return isLoadingNetwork;
			}
			set
			{
				if (SetProperty(ref isLoadingNetwork, value))
				{
					// Starting a load blanks the displayed values; ending it keeps whatever
					// HandleResponse has just set.
					if (value) 
					{
						FilterValues = null;
					}
				}
			}
		}

		private bool hasChanges = false;
		private bool isClosing = false;

		private readonly ProductService productService = Context.Resolve<ProductService>();

		private bool isLoadingNetwork;
		private bool failed;

		private FilterValue<string> selectedValue;

		public bool Failed
		{
			get
			{
				return failed;
			}
			set
			{
				SetProperty(ref failed, value);
			}
		}

		public ProductSearchViewModel ProductSearchViewModel { get; set; }
		public override ProductFilter SelectedProductFilter
		{
			get
			{
				return ProductSearchViewModel.SelectedProductFilter;
			}
			// The old tab is deselected before the new one is selected, so picking the current tab
			// again keeps it selected and changes nothing else.
			set
			{
				ProductSearchViewModel.SelectedProductFilter.Selected = false;
				value.Selected = true;
				if (ProductSearchViewModel.SelectedProductFilter != value)
				{
					ProductSearchViewModel.SelectedProductFilter = value;
					OnPropertyChanged();
					UserSelectedProductFilter();
				}
			}
		}

		/// <summary>
		/// While a request is in flight the values are blanked and left to HandleResponse, which
		/// calls SetFilterValues for whichever tab is selected when the response arrives.
		/// </summary>
		private void UserSelectedProductFilter()
		{
			if (makingRequest)
			{
				IsLoadingNetwork = true;
				FilterValues = null;
				return;
			}
			SetFilterValues();
		}

		/// <summary>
		/// Changes the selection without touching the tabs' Selected flags or rebuilding the
		/// values.
		/// </summary>
		public void SetSelectedProductFilter(ProductFilter value)
		{
			if (ProductSearchViewModel.SelectedProductFilter != value)
			{
				ProductSearchViewModel.SelectedProductFilter = value;
				OnPropertyChanged(nameof(SelectedProductFilter));
			}
		}

		List<SuperDepartment> SuperDepartments = new List<SuperDepartment>();

		CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();

		public ProductFiltersViewModel(Page page, ProductSearchViewModel productSearchViewModel)
		{
			Page = page;
			ProductSearchViewModel = productSearchViewModel;
			ProductSearchViewModel.ClearedSearch += ClearSearch;

			// Both close commands are disabled once ExitModal starts.
			CloseCommand = new Command(async () => await ShowResultsClose(), () => !isClosing);
			ReloadCommand = new Command(() => ReloadValues());
			ResetCommand = new Command(ResetSelections);
			OnSelection = new Command<FilterValue<string>>(OnSelected);

			Gender = ProductSearchViewModel.ProductSearch.Gender;
			SelectedGenderCommand = new Command<Gender>((gender) => SetActiveTab(gender.ToString()));

			ReloadValues();
			Title = "Filters";
			FinishedText = "Show Results";

			MenuLabel = "Close";
			MenuIcon = "ic_x";
			MenuCommand = new Command(async () => await XClose(), () => !isClosing);
		}

		/// <summary>
		/// Requests again through the debounce without first clearing the current filters.
		/// </summary>
		private void ClearSearch(object sender, EventArgs args)
		{
			hasChanges = true;
			ResetValuesCancellable();
		}

		/// <summary>
		/// Marks the search changed, switches gender through ProductSearchViewModel using the
		/// Gender property, and reloads.
		/// </summary>
		void SetActiveTab(string gender)
		{
			Gender g;
			Enum.TryParse(gender, out g);

			hasChanges = true;
			ProductSearchViewModel.SwitchGender(Gender);
			ReloadValues();
		}

		void ResetSelections()
		{
			if (ProductSearchViewModel.HasFilters)
			{
				hasChanges = true;
				ProductSearchViewModel.ResetCurrentGenderFilterSelections();

				ReloadValues();
			}
		}

		private void ReloadValues()
		{
			FiltersVisible = true;
			IsLoadingNetwork = true;
			Filters = null;
			Failed = false;

			ResetValuesCancellable();
		}

		/// <summary>
		/// Debounces filter requests. Swapping in a new token source and cancelling the old one
		/// cancels any earlier delay still pending, so calls within 0.15 s of each other make a
		/// single GetFilters call. A response arriving after its token source has been replaced is
		/// dropped as well. Both continuations run on the calling thread's synchronization context,
		/// so HandleResponse updates bound properties there.
		/// </summary>
		void ResetValuesCancellable()
		{
			/**
			 * We can rest here for a few hundred milliseconds and
			 * address requests in quick succession, i.e. the case
			 * of resetting the filters when someone spams that
			 * button 
			 */
			Interlocked.Exchange(ref cancellationTokenSource, new CancellationTokenSource()).Cancel();

			// Cleared in HandleResponse; while it is set, tab switches wait for the response.
			makingRequest = true;

			Task.Delay(TimeSpan.FromSeconds(0.15), cancellationTokenSource.Token).ContinueWith((obj) =>
			{
				return productService.GetFilters(ProductSearchViewModel.ProductSearch).DisableDefaultErrorHandling()
				.ExecuteAsync().ContinueWith(HandleResponse, cancellationTokenSource.Token, TaskContinuationOptions.DenyChildAttach | TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.FromCurrentSynchronizationContext());
			}, cancellationTokenSource.Token, TaskContinuationOptions.DenyChildAttach | TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.FromCurrentSynchronizationContext());
		}

		/// <summary>
		/// On success the new filters replace the old ones, every tab is relabelled from the
		/// search, and the values are rebuilt; on failure the list is hidden and Failed is set.
		/// Either way the request flags are cleared last.
		/// </summary>
		void HandleResponse(Task<ServiceResponse<List<ProductFilter>>> responseTask)
		{
			var response = responseTask.Result;
			if (response.IsSuccess)
			{
				Failed = false;

				Filters = response.Data;

				// If Size was selected before, the new Size instance is selected; if no filter has
				// that name, the first filter is.
				SetSelectedProductFilter(Filters.FirstOrDefault(pf => pf.FilterName.Equals(SelectedProductFilter?.FilterName)) ?? Filters.FirstOrDefault());
				foreach (var filter in Filters)
				{
					filter.SetLabel(ProductSearchViewModel.ProductSearch);
				}

				FiltersVisible = Filters?.Count > 0;
				SetFilterValues();
			}
			else
			{
				Failed = true;

				FiltersVisible = false;
				FilterValues = null;
			}
			makingRequest = false;
			IsLoadingNetwork = false;
		}

		void SetFilterValues()
		{
			if (SelectedProductFilter != null)
			{
				MarkSelected(SelectedProductFilter.Values);
				FilterValues = SelectedProductFilter.ProcessedValues;
			}
		}

		/// <summary>
		/// Walks the whole tree, setting Selected on each value whose ParamName entry in the search
		/// contains it; this only ever sets flags to true and never clears them.
		/// </summary>
		public void MarkSelected(List<FilterValue<string>> values)
		{
			foreach (var value in values)
			{
				if (ProductSearchViewModel.ProductSearch.Filters.ContainsKey(value.ParamName) && ProductSearchViewModel.ProductSearch.Filters[value.ParamName].Contains(value.Value))
				{
					value.Selected = true;
				}

				if (value.SubValues != null && value.SubValues.Count > 0)
				{
					MarkSelected(value.SubValues);
				}
			}
		}

		bool makingRequest = false;

		public override FilterValue<string> SelectedValue
		{
			get
			{
				return selectedValue;
			}
			set
			{
				// Forwards the tapped item to OnSelection and then resets the property to null, so
				// the binding reads back no selection.
				if (value != null)
				{
					OnSelection?.Execute(value);
					selectedValue = null;
					OnPropertyChanged("SelectedValue");
				}
			}
		}

		/// <summary>
		/// After updating the search, the visible list is rebuilt from ProcessedValues. If nothing
		/// in it is selected, the parameter's entry is removed from the search. A debounced reload
		/// follows, and all tab labels are refreshed at once without waiting for it.
		/// </summary>
		public void OnSelected(FilterValue<string> filterValue)
		{
			if (filterValue != null)
			{
				hasChanges = true;
				ProductSearchViewModel.UpdateFilter(filterValue);

				FilterValues = SelectedProductFilter.ProcessedValues;
				if (FilterValues.FindAll((f) => f.Selected).Count == 0)
				{
					ProductSearchViewModel.ProductSearch.Filters.Remove(filterValue.ParamName);
				}

				ResetValuesCancellable();

				foreach (var filter in Filters)
				{
					filter.SetLabel(ProductSearchViewModel.ProductSearch);
				}
			}
		}

		/// <summary>
		/// Disabling both close commands first stops a second tap from popping the modal twice; a
		/// product refresh is sent only when something changed.
		/// </summary>
		async Task ExitModal()
		{
			isClosing = true;
			CloseCommand.ChangeCanExecute();
			MenuCommand.ChangeCanExecute();

			if (hasChanges)
			{
				Context.Resolve<MessageManager>().SendProductRefresh(this, true, null);
			}

			await Page.Navigation.PopModalAsync();
		}

		/// <summary>
		/// The two close paths differ only in the analytics event they log.
		/// </summary>
		async Task XClose()
		{
			AnalyticsConnect.LogEvent(Event.ProductFilters_ProductFiltersExit, null, new Dictionary<string, object>
			{
				{ "has_changes", hasChanges }
			});
			await ExitModal();
		}

		async Task ShowResultsClose()
		{
			AnalyticsConnect.LogEvent(Event.ProductFilters_ProductFiltersShowResults, null, new Dictionary<string, object>
			{
				{ "has_changes", hasChanges }
			});
			await ExitModal();
		}

		/// <summary>
		/// Detaches the ClearedSearch handler attached in the constructor.
		/// </summary>
		public override void CleanUp()
		{
			ProductSearchViewModel.ClearedSearch -= ClearSearch;
		}
	}
}
