// Stand-in for AlphaChiTech.Virtualization: a collection that fetches its items page by page from an async provider.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace AlphaChiTech.Virtualization
{
    public interface IItemSourceProvider<T> : IBaseSourceProvider, INotifyCollectionChanged
    {
        int Count { get; }
        T GetAt(int index);
        int IndexOf(T item);
        bool Remove(T item);
        Task ResetAsync();
    }

    public class PaginationManager<T> : IItemSourceProvider<T>
    {
        readonly IPagedSourceProviderAsync<T> provider;
        readonly int pageSize, maxPages;
        readonly object gate = new object();
        readonly Dictionary<int, T> items = new Dictionary<int, T>();
        readonly Dictionary<int, T> placeholders = new Dictionary<int, T>();
        readonly HashSet<int> fetched = new HashSet<int>(), loading = new HashSet<int>();
        int count = -1, generation;
        bool countLoading;

        /// <summary>
        /// The reclaimer, expiry comparer, maxDeltas, maxDistance and sectionContext arguments are
        /// ignored in this stub, whereas the library's manager uses the reclaimer and the expiry
        /// comparer to release and expire pages.
        /// </summary>
        public PaginationManager(IPagedSourceProviderAsync<T> provider, IPageReclaimer<T> reclaimer = null, IPageExpiryComparer expiryComparer = null,
            int pageSize = 100, int maxPages = 100, int maxDeltas = -1, int maxDistance = -1, string sectionContext = "")
        {
            this.provider = provider ?? throw new ArgumentNullException(nameof(provider));
            this.pageSize = Math.Max(1, pageSize);
            this.maxPages = maxPages;
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public int Count
        {
            get
            {
                lock (gate)
                {
                    if (count < 0 && !countLoading) LoadCount();
                    return Math.Max(count, 0);
                }
            }
        }

        void LoadCount()
        {
            countLoading = true;
            int gen = generation;
            Load(provider.GetCountAsync, t => CountArrived(gen, t, false));
        }

        bool CountArrived(int gen, Task<int> t, bool reset)
        {
            lock (gate)
            {
                if (gen != generation) return false;
                countLoading = false;
                count = t.Status == TaskStatus.RanToCompletion ? Math.Max(0, t.Result) : 0;
            }
            if (t.IsFaulted) Console.Error.WriteLine("[Virtualization] count failed: " + t.Exception.GetBaseException().Message);
            if (reset) OnReset(count);
            Raise(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            return true;
        }

        // Runs provider work off the UI thread and hands its result to the UI thread; the device counts it as a request until then.
        static void Load<R>(Func<Task<R>> work, Action<Task<R>> onUI)
        {
            DeviceHost.BeginRequest();
            Task.Run(work).ContinueWith(t =>
            {
                VirtualizationManager.Instance.RunOnUI(() => onUI(t));
                DeviceHost.EndRequest();
            });
        }

        public T GetAt(int index)
        {
            lock (gate)
            {
                if (index < 0 || index >= Math.Max(count, 0)) throw new ArgumentOutOfRangeException(nameof(index));
                if (items.TryGetValue(index, out var item)) return item;
                int page = index / pageSize, offset = index % pageSize;
                if (!countLoading && !fetched.Contains(page) && !loading.Contains(page)) LoadPage(page);
                if (!placeholders.TryGetValue(index, out var placeholder))
                    placeholders[index] = placeholder = provider.GetPlaceHolder(index, page, offset);
                return placeholder;
            }
        }

        void LoadPage(int page)
        {
            loading.Add(page);
            int gen = generation;
            Load(() => provider.GetItemsAtAsync(page * pageSize, pageSize, true), t => PageArrived(gen, page, t));
        }

        void PageArrived(int gen, int page, Task<PagedSourceItemsPacket<T>> t)
        {
            var added = new List<T>();
            var replaced = new List<T>();
            int start = page * pageSize;
            lock (gate)
            {
                if (gen != generation) return;
                loading.Remove(page);
                fetched.Add(page);
                if (t.IsFaulted) Console.Error.WriteLine("[Virtualization] page " + page + " failed: " + t.Exception.GetBaseException().Message);
                var got = t.Status != TaskStatus.RanToCompletion ? new List<T>() : t.Result?.Items?.Take(pageSize).ToList() ?? new List<T>();
                for (int i = 0; i < got.Count && start + i < count; i++)
                {
                    items[start + i] = got[i];
                    placeholders.Remove(start + i, out var old);
                    added.Add(got[i]);
                    replaced.Add(old);
                }
                // Once more than maxPages pages are held, this stub drops the page farthest from
                // the one just loaded, whereas the library leaves that choice to its page
                // reclaimer.
                while (maxPages > 0 && fetched.Count > maxPages)
                {
                    int far = fetched.OrderByDescending(p => Math.Abs(p - page)).First();
                    fetched.Remove(far);
                    for (int i = far * pageSize; i < (far + 1) * pageSize; i++) items.Remove(i);
                }
            }
            if (added.Count > 0) Raise(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, added, replaced, start));
        }

        public int IndexOf(T item)
        {
            lock (gate)
                foreach (var pair in items)
                    if (EqualityComparer<T>.Default.Equals(pair.Value, item)) return pair.Key;
            return -1;
        }

        public bool Remove(T item)
        {
            int index;
            lock (gate)
            {
                index = IndexOf(item);
                if (index < 0) return false;
                foreach (var map in new[] { items, placeholders })
                {
                    var later = map.Where(p => p.Key > index).OrderBy(p => p.Key).ToList();
                    map.Remove(index);
                    foreach (var p in later) { map.Remove(p.Key); map[p.Key - 1] = p.Value; }
                }
                count--;
                // a page whose last slot came from a page not held any more must be fetched again
                fetched.RemoveWhere(p => p >= index / pageSize && (p + 1) * pageSize - 1 < count && !items.ContainsKey((p + 1) * pageSize - 1));
            }
            Raise(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, index));
            return true;
        }

        public Task ResetAsync()
        {
            int gen;
            lock (gate)
            {
                gen = ++generation;
                items.Clear(); placeholders.Clear(); fetched.Clear(); loading.Clear();
                countLoading = true;
            }
            var applied = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            Load(provider.GetCountAsync, t => applied.SetResult(CountArrived(gen, t, true)));
            return applied.Task;
        }

        public void OnReset(int count) => provider.OnReset(count);

        void Raise(NotifyCollectionChangedEventArgs e) => CollectionChanged?.Invoke(this, e);
    }
}
