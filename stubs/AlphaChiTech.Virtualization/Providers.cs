// Stand-in for AlphaChiTech.Virtualization: the provider contracts and the UI-thread dispatcher.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace AlphaChiTech.Virtualization
{
    public interface IBaseSourceProvider
    {
        void OnReset(int count);
    }

    public interface IPagedSourceProvider<T> : IBaseSourceProvider
    {
        PagedSourceItemsPacket<T> GetItemsAt(int pageoffset, int count, bool usePlaceholder);
        int Count { get; }
        int IndexOf(T item);
    }

    public interface IPagedSourceProviderAsync<T> : IPagedSourceProvider<T>
    {
        Task<PagedSourceItemsPacket<T>> GetItemsAtAsync(int pageoffset, int count, bool usePlaceholder);
        T GetPlaceHolder(int index, int page, int offset);
        Task<int> GetCountAsync();
        Task<int> IndexOfAsync(T item);
    }

    /// <summary>
    /// Both interfaces declare no members in this stub, unlike the library's page reclaimer and
    /// expiry comparer, which define paging hooks.
    /// </summary>
    public interface IPageReclaimer<T> { }

    public interface IPageExpiryComparer { }

    public class PagedSourceItemsPacket<T>
    {
        public IEnumerable<T> Items { get; set; }
    }

    public class CountChangedEventArgs : EventArgs
    {
        public int Count { get; set; }
        public bool NeedsReset { get; set; }
    }

    public delegate void OnCountChanged(object sender, CountChangedEventArgs args);

    public class VirtualizationManager
    {
        static VirtualizationManager instance;
        readonly ConcurrentQueue<Action> pending = new ConcurrentQueue<Action>();

        public static VirtualizationManager Instance => instance ??= new VirtualizationManager();
        public static bool IsInitialized => instance?.UIThreadExcecuteAction != null;

        public Action<Action> UIThreadExcecuteAction { get; set; }

        // Runs an action on the UI thread, or queues it for ProcessActions while no dispatcher is set.
        internal void RunOnUI(Action action)
        {
            var ui = UIThreadExcecuteAction;
            if (ui != null) ui(action); else pending.Enqueue(action);
        }

        public void ProcessActions()
        {
            while (pending.TryDequeue(out var action)) action();
        }
    }
}
