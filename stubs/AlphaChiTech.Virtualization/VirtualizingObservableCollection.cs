// Stand-in for AlphaChiTech.Virtualization: the observable list face of a PaginationManager, for item controls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Threading.Tasks;

namespace AlphaChiTech.Virtualization
{
    public class VirtualizingObservableCollection<T> : IList, IReadOnlyList<T>, INotifyCollectionChanged, INotifyPropertyChanged
    {
        readonly IItemSourceProvider<T> provider;

        public VirtualizingObservableCollection(IItemSourceProvider<T> provider)
        {
            this.provider = provider ?? throw new ArgumentNullException(nameof(provider));
            provider.CollectionChanged += (s, e) =>
            {
                CollectionChanged?.Invoke(this, e);
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Count)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Item[]"));
            };
        }

        public VirtualizingObservableCollection(IPagedSourceProviderAsync<T> asyncProvider, IPageReclaimer<T> reclaimer = null, IPageExpiryComparer expiryComparer = null,
            int pageSize = 100, int maxPages = 100, int maxDeltas = -1, int maxDistance = -1)
            : this(new PaginationManager<T>(asyncProvider, reclaimer, expiryComparer, pageSize, maxPages, maxDeltas, maxDistance)) { }

        public event NotifyCollectionChangedEventHandler CollectionChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        public int Count => provider.Count;
        public T this[int index] => provider.GetAt(index);
        public bool Contains(T item) => provider.IndexOf(item) >= 0;
        public int IndexOf(T item) => provider.IndexOf(item);
        public bool Remove(T item) => provider.Remove(item);
        public Task ResetAsync() => provider.ResetAsync();

        public IEnumerator<T> GetEnumerator()
        {
            for (int i = 0; i < Count; i++) yield return this[i];
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        object IList.this[int index] { get => this[index]; set => throw new NotSupportedException(); }
        bool IList.IsReadOnly => false;
        bool IList.IsFixedSize => false;
        bool ICollection.IsSynchronized => false;
        object ICollection.SyncRoot => this;
        bool IList.Contains(object value) => value is T t && Contains(t);
        int IList.IndexOf(object value) => value is T t ? IndexOf(t) : -1;
        void IList.Remove(object value) { if (value is T t) Remove(t); }
        void ICollection.CopyTo(Array array, int index) { foreach (var item in this) array.SetValue(item, index++); }
        /// <summary>
        /// Add, Insert, RemoveAt and Clear all throw in this stub, whereas the library's collection
        /// passes such edits to an editable provider.
        /// </summary>
        int IList.Add(object value) => throw new NotSupportedException();
        void IList.Insert(int index, object value) => throw new NotSupportedException();
        void IList.RemoveAt(int index) => throw new NotSupportedException();
        void IList.Clear() => throw new NotSupportedException();
    }
}
