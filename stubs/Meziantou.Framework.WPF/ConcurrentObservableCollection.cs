// Stand-in for Meziantou.Framework.WPF (not served by any registry): ConcurrentObservableCollection<T>, the members the code calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows.Threading;

namespace Meziantou.Framework.WPF.Collections
{
    /// <summary>
    /// A list that any thread may change: changes are made under a lock, enumeration walks a snapshot,
    /// and change notifications are raised on the dispatcher of the thread that created the collection.
    /// </summary>
    public class ConcurrentObservableCollection<T> : IList<T>, IReadOnlyList<T>, IList, INotifyCollectionChanged, INotifyPropertyChanged
    {
        private readonly List<T> items = new List<T>();
        private readonly object sync = new object();
        private readonly Dispatcher dispatcher = Dispatcher.FromThread(System.Threading.Thread.CurrentThread);

        public event NotifyCollectionChangedEventHandler CollectionChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        public ConcurrentObservableCollection() { }
        public ConcurrentObservableCollection(IEnumerable<T> collection) { items.AddRange(collection); }

        public int Count { get { lock (sync) return items.Count; } }
        public bool IsReadOnly { get { return false; } }

        public T this[int index]
        {
            get { lock (sync) return items[index]; }
            set { lock (sync) items[index] = value; NotifyReset(); }
        }

        public void Add(T item) { lock (sync) items.Add(item); NotifyReset(); }
        public void AddRange(IEnumerable<T> collection) { var list = collection.ToList(); lock (sync) items.AddRange(list); NotifyReset(); }
        public void Insert(int index, T item) { lock (sync) items.Insert(index, item); NotifyReset(); }
        public bool Remove(T item) { bool removed; lock (sync) removed = items.Remove(item); if (removed) NotifyReset(); return removed; }
        public void RemoveAt(int index) { lock (sync) items.RemoveAt(index); NotifyReset(); }
        public void Clear() { lock (sync) items.Clear(); NotifyReset(); }
        public void Sort(IComparer<T> comparer) { lock (sync) items.Sort(comparer); NotifyReset(); }
        public bool Contains(T item) { lock (sync) return items.Contains(item); }
        public int IndexOf(T item) { lock (sync) return items.IndexOf(item); }
        public void CopyTo(T[] array, int arrayIndex) { lock (sync) items.CopyTo(array, arrayIndex); }

        public IEnumerator<T> GetEnumerator()
        {
            T[] snapshot;
            lock (sync) snapshot = items.ToArray();
            return ((IEnumerable<T>)snapshot).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        private void NotifyReset()
        {
            Action raise = () =>
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Count"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Item[]"));
                CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            };
            if (dispatcher == null || dispatcher.CheckAccess()) raise();
            else dispatcher.BeginInvoke(raise);
        }

        // IList (non-generic), for WPF item sources.
        object IList.this[int index] { get { return this[index]; } set { this[index] = (T)value; } }
        bool IList.IsFixedSize { get { return false; } }
        bool ICollection.IsSynchronized { get { return true; } }
        object ICollection.SyncRoot { get { return sync; } }
        int IList.Add(object value) { lock (sync) { items.Add((T)value); } NotifyReset(); return Count - 1; }
        bool IList.Contains(object value) { return value is T t && Contains(t); }
        int IList.IndexOf(object value) { return value is T t ? IndexOf(t) : -1; }
        void IList.Insert(int index, object value) { Insert(index, (T)value); }
        void IList.Remove(object value) { if (value is T t) Remove(t); }
        void ICollection.CopyTo(Array array, int index) { lock (sync) ((ICollection)items).CopyTo(array, index); }
    }
}
