/*
 * Feeds product search results to a virtualized list as rows of two product cells. GetCountAsync
 * fetches the result total, stores it in Count and reports the number of rows, while
 * GetItemsAtAsync fetches one page and PairProducts groups its products into rows. Both paths
 * share Count: a page whose total differs from it produces a count change with a reset instead of
 * items. Count also decides which placeholder and failed rows get a second cell.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using AlphaChiTech.Virtualization;
using GuestMobileApp.Api;
using GuestMobileApp.Configuration;
using GuestMobileApp.Model;
using GuestMobileApp.Net;

namespace GuestMobileApp.ViewModels.ProductBrowse
{
	public class ProductResultSource : IPagedSourceProviderAsync<ProductSummaryPair>
	{
		int _itemsPerPage;
		int _itemsPerCell;
		/// <summary>
		/// Rows per page: 20 items per page at 2 per cell gives 10.
		/// </summary>
		int _rows { get { return _itemsPerPage / _itemsPerCell; } }

		public event OnCountChanged CountChanged;
		public ProductSearch ProductSearch { get { return productBrowseViewModel.ProductSearchViewModel.ProductSearch; } }

		private readonly ProductService productService = Context.Resolve<ProductService>();
		private ProductBrowseViewModel productBrowseViewModel;

		public ProductResultSource(ProductBrowseViewModel productBrowseViewModel, int pageSize, int cellSize)
		{
			this.productBrowseViewModel = productBrowseViewModel;
			_itemsPerPage = pageSize;
			_itemsPerCell = cellSize;
		}

		public int count { get; set; }
		public int Count
		{
			get { return count; }
			// Raises CountChanged before storing the value, so handlers that read Count still see
			// the old total.
			set
			{
				OnCountChanged(value);
				count = value;
			}
		}

		/// <summary>
		/// Shows refreshing only while no positive count is known. A fault or null result sets
		/// Count to -1 and reports 0 rows; otherwise the row count rounds up, so 7 products at 2
		/// per cell gives 4 rows. A total of zero also asks the browse view model to check the
		/// other gender's results.
		/// </summary>
		public Task<int> GetCountAsync()
		{
			if (count <= 0)
			{
				productBrowseViewModel.IsRefreshing = true;
			}

			return productService.GetPagedStoreProductsSize(ProductSearch).ContinueWith((response) =>
			{
				if (response.IsFaulted || response.Result == null)
				{
					Count = -1;
					return 0;
				}
				else
				{
					Count = (int)response.Result.TotalElements;

					if (Count == 0)
					{
						productBrowseViewModel.CheckForOtherGenderResults(response.Result);
					}

					return (int)Math.Ceiling((double)response.Result.TotalElements / _itemsPerCell);
				}
			});
		}

		/// <summary>
		/// The synchronous path returns an empty packet; items come from GetItemsAtAsync.
		/// </summary>
		public PagedSourceItemsPacket<ProductSummaryPair> GetItemsAt(int pageoffset, int count, bool usePlaceholder)
		{
			return new PagedSourceItemsPacket<ProductSummaryPair>
			{
				Items = new List<ProductSummaryPair>()
			};
		}

		public Task<PagedSourceItemsPacket<ProductSummaryPair>> GetItemsAtAsync(int pageoffset, int count, bool usePlaceholder)
		{

			return Task.Run(() =>
			{
				// Turns the row offset into a page index: with 10 rows per page, offset 10
				// requests page 1.
				var productSummaries = productService.GetPagedStoreProducts(ProductSearch, (pageoffset == 0) ? pageoffset : pageoffset / _rows, null, (response) => { }, null);
				return productSummaries.ContinueWith((productSummaries2) =>
				{
					return PairProducts(productSummaries2.Result, pageoffset, count);
				});
			});
		}

		protected virtual void OnCountChanged(int count, bool needsReset = false)
		{
			CountChanged?.Invoke(this, new CountChangedEventArgs
			{
				Count = count,
				NeedsReset = needsReset
			});
		}

		/// <summary>
		/// The second cell is a placeholder only if a product exists for it: with Count 5 at 2 per
		/// cell, row 2 gives 2*2+1 = 5, which is not below 5, so only one placeholder shows.
		/// </summary>
		public ProductSummaryPair GetPlaceHolder(int index, int page, int offset)
		{
			return new ProductSummaryPair
			(
				new ProductCellViewModel { IsPlaceholder = true },
				new ProductCellViewModel { IsPlaceholder = index * _itemsPerCell + 1 < Count }
			);
		}

		/// <summary>
		/// Item lookups always return -1, in both the synchronous and asynchronous forms.
		/// </summary>
		public int IndexOf(ProductSummaryPair item)
		{
			return -1;
		}

		public Task<int> IndexOfAsync(ProductSummaryPair item)
		{
			return Task.Run(() => -1);
		}

		public void OnReset(int count)
		{
		}

		/// <summary>
		/// If the response succeeded but reports a total other than Count, this raises CountChanged
		/// with NeedsReset and returns a packet with no items.
		/// </summary>
		PagedSourceItemsPacket<ProductSummaryPair> PairProducts(ServiceResponse<ProductPage<ProductSummary>> response, int pageOffset, int pageCount)
		{
			var results = new PagedSourceItemsPacket<ProductSummaryPair>();

			var productSummaries = new List<ProductSummaryPair>();
			results.Items = productSummaries;

			if (response.Data?.Content != null)
			{
				if (response.IsSuccessStatusCode && response.Data.TotalElements != Count)
				{
					OnCountChanged((int)response.Data.TotalElements, true);
					return results;
				}

				// Pairs item i with item i+1, and an odd last product gets an empty second cell; 5
				// products at 2 per cell give rows (0,1), (2,3) and (4, empty).
				for (int i = 0; i < response.Data.Content.Count; i += _itemsPerCell)
				{
					var cell1 = new ProductCellViewModel(response.Data.Content[i]);
					var cell2 = i + 1 >= response.Data.Content.Count ? new ProductCellViewModel { IsEmpty = true } : new ProductCellViewModel(response.Data.Content[i + 1]);
					productSummaries.Add(new ProductSummaryPair(cell1, cell2));
				}
			}

			// An empty result, from a failure or a count reset, fills the requested rows with
			// failed cells. The second cell fails only if its product exists: with Count 5 at 2
			// per cell, offset 2 gives 3*2 = 6 > 5, so only the first cell is marked.
			if (productSummaries.Count == 0)
			{
				for (int i = 0; i < pageCount; ++i)
				{
					productSummaries.Add(new ProductSummaryPair(
						new ProductCellViewModel { Failed = true },
						new ProductCellViewModel { Failed = ((pageOffset + i + 1) * _itemsPerCell <= Count) }
					));
				}
			}

			return results;
		}
	}
}
