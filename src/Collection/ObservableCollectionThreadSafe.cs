/*
 * Keeps an ObservableCollection usable from several threads by guarding every read and write with
 * one private lock, which is also handed to WPF through EnableCollectionSynchronization so
 * bindings take the same lock. Change notifications go to each handler separately: a handler owned
 * by a DispatcherObject on another thread gets a Reset posted to its dispatcher, and other
 * handlers are called in place. The range methods run inside RunBatch, which holds back
 * notifications while _batchDepth is above zero and then raises one Count (when it changed), one
 * Item[] and one Reset. Enumeration and the copy methods hand out snapshots taken under the lock.
 */
using Lib.Log;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows.Data;
using System.Windows.Threading;

namespace Lib.WPF.Collection
{
    /// <summary>
    /// Because the class lists the generic and non-generic list interfaces again, calls made
    /// through those interfaces reach the explicit implementations at the end, which forward to the
    /// locking members here.
    /// </summary>
    public sealed class ObservableCollectionThreadSafe<T> : ObservableCollection<T>, IList<T>, ICollection<T>, IEnumerable<T>, System.Collections.IEnumerable, System.Collections.IList, System.Collections.ICollection
    {
        /// <summary>
        /// The single lock object, shared with WPF binding and returned as SyncRoot; Monitor locks
        /// are reentrant, so members holding it can call each other.
        /// </summary>
        private readonly object _obj = new();
        /// <summary>
        /// Nesting count of RunBatch calls; while it is above zero, collection and property
        /// notifications are suppressed.
        /// </summary>
        private int _batchDepth;
        /// <summary>
        /// Count at the start of the outermost batch, compared at its end to decide whether a Count
        /// notification is due.
        /// </summary>
        private int _batchInitialCount;
        /// <summary>
        /// Set when a change notification was suppressed, so a batch that changed nothing raises
        /// nothing.
        /// </summary>
        private bool _batchChanged;

        #region 构造函数
        public ObservableCollectionThreadSafe()
        {
            // WPF takes _obj whenever a binding reads this collection, so UI reads and background
            // writes don't overlap.
            BindingOperations.EnableCollectionSynchronization(this, _obj);
        }

        public ObservableCollectionThreadSafe(IEnumerable<T> list)
        {
            if (list == null)
            {
                throw new ArgumentNullException(nameof(list));
            }

            // Items are inserted before synchronization is enabled; no one else can hold a
            // reference yet, so no handler is attached to receive the notifications raised here.
            lock (_obj)
            {
                foreach (var item in list)
                {
                    InsertItem(Count, item);
                }
            }

            BindingOperations.EnableCollectionSynchronization(this, _obj);
        }
        #endregion

        #region 自定义公共方法
        /// <summary>
        /// Runs caller code with the lock held, so several reads and writes through the passed
        /// collection form one step relative to other threads; the action may call this
        /// collection's own methods, but every other thread and binding waits until it returns.
        /// </summary>
        public void ConcurrentAction(Action<ObservableCollection<T>> action)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            lock (_obj)
            {
                action(this);
            }
        }

        /// <summary>
        /// Works like ConcurrentAction but returns the function's result, computed while the lock
        /// is held.
        /// </summary>
        public TResult ConcurrentFunc<TResult>(Func<ObservableCollection<T>, TResult> func)
        {
            if (func == null)
            {
                throw new ArgumentNullException(nameof(func));
            }

            lock (_obj)
            {
                return func(this);
            }
        }
        #endregion

        #region 基类继承方法
        /// <summary>
        /// Overriding the event gives this class its own handler list, which OnCollectionChanged
        /// walks one delegate at a time.
        /// </summary>
        public override event NotifyCollectionChangedEventHandler? CollectionChanged;

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // Inside a batch the change is only recorded; RunBatch raises a single Reset
            // afterwards.
            if (_batchDepth > 0)
            {
                _batchChanged = true;
                return;
            }

            var handler = CollectionChanged;

            if (handler == null)
            {
                return;
            }

            // Each delegate is handled on its own, so one failing or cross-thread handler does not
            // stop the others.
            foreach (var du in handler.GetInvocationList())
            {
                var d = (NotifyCollectionChangedEventHandler)du;

                try
                {
                    if (d.Target is DispatcherObject dispObj)
                    {
                        var dispatcher = dispObj.Dispatcher;

                        // A handler owned by a UI object on another thread cannot be called here
                        // and gets a posted call instead; handlers with no DispatcherObject
                        // target, or whose dispatcher is the current thread's, fall through to the
                        // direct call.
                        if (dispatcher != null && !dispatcher.CheckAccess())
                        {
                            // 使用 InvokeAsync，不报异常，不阻塞后台线程
                            dispatcher.InvokeAsync(() =>
                            {
                                try
                                {
                                    // The posted call sends Reset rather than e, because by the
                                    // time it runs the collection may have changed again and the
                                    // indices in e could no longer match.
                                    d(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                                }
                                catch (Exception ex)
                                {
                                    Logger.Error("ObservableCollectionThreadSafe.log", "[ObservableCollectionThreadSafe]OnCollectionChanged error.", ex);
                                }
                                
                            }, DispatcherPriority.DataBind);
                            continue;
                        }
                    }

                    // UI 线程直接调用
                    d(this, e);
                }
                catch (Exception ex)
                {
                    // Exceptions from a direct call are logged, and the loop goes on to the next
                    // handler.
                    Logger.Error("ObservableCollectionThreadSafe.log", "[ObservableCollectionThreadSafe]OnCollectionChanged error.", ex);
                }
            }
        }

        /// <summary>
        /// Count and Item[] notifications raised by the base inside a batch are dropped; RunBatch
        /// raises them itself at the end.
        /// </summary>
        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (_batchDepth == 0)
            {
                base.OnPropertyChanged(e);
            }
        }
        #endregion

        #region 批量操作 ：传入的 action 执行期间，Add/Insert/Remove/Clear 等修改不会触发任何通知；批量结束后只发出一次通知。
        /// <summary>
        /// Callers hold _obj before calling, which keeps the depth and flag fields consistent. Only
        /// the outermost call resets the state and raises notifications, so nested batches collapse
        /// into one. Example: AddRange of 3 items onto 2 starts at count 2 and ends at 5, so Count,
        /// Item[] and Reset are raised; ReplaceAll of 3 items over 3 leaves Count at 3, so only
        /// Item[] and Reset are raised.
        /// </summary>
        private void RunBatch(Action action)
        {
            if (_batchDepth == 0)
            {
                _batchInitialCount = Count;
                _batchChanged = false;
            }

            _batchDepth++;

            try
            {
                action();
            }
            finally
            {
                // The finally lowers the depth even when the action throws, and still raises
                // notifications for changes made before the exception.
                _batchDepth--;

                if (_batchDepth == 0 && _batchChanged)
                {
                    _batchChanged = false;

                    if (_batchInitialCount != Count)
                    {
                        base.OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
                    }

                    base.OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
                    // The depth is back at zero here, so this Reset goes through the dispatching
                    // path instead of being suppressed.
                    OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                }
            }
        }
        #endregion

        #region override 虚方法（线程安全）
        /// <summary>
        /// These overrides lock so that changes reaching them through base Collection&lt;T&gt;
        /// members are also serialized; the public members below already hold the lock when they
        /// call the base methods.
        /// </summary>
        protected override void InsertItem(int index, T item)
        {
            lock (_obj)
            {
                base.InsertItem(index, item);
            }
        }

        protected override void ClearItems()
        {
            lock (_obj)
            {
                base.ClearItems();
            }
        }

        protected override void MoveItem(int oldIndex, int newIndex)
        {
            lock (_obj)
            {
                base.MoveItem(oldIndex, newIndex);
            }
        }

        protected override void RemoveItem(int index)
        {
            lock (_obj)
            {
                base.RemoveItem(index);
            }
        }

        protected override void SetItem(int index, T item)
        {
            lock (_obj)
            {
                base.SetItem(index, item);
            }
        }
        #endregion

        #region IList<T>, ICollection<T>, IEnumerable<T> 公共成员（加锁）

        /// <summary>
        /// The new members here are bound only when the caller's static type is this class; a call
        /// through a base-class reference binds to the base member instead.
        /// </summary>
        public new T this[int index]
        {
            get
            {
                lock (_obj)
                {
                    return base[index];
                }
            }
            set
            {
                lock (_obj)
                {
                    // The setter calls base.SetItem directly while holding the lock, which still
                    // raises a Replace notification through OnCollectionChanged.
                    base.SetItem(index, value);
                }
            }
        }

        public new int Count
        {
            get
            {
                lock (_obj)
                {
                    return base.Count;
                }
            }
        }

        public new bool Contains(T item)
        {
            lock (_obj)
            {
                return base.Contains(item);
            }
        }

        public new int IndexOf(T item)
        {
            lock (_obj)
            {
                return base.IndexOf(item);
            }
        }

        public new void CopyTo(T[] array, int arrayIndex)
        {
            lock (_obj)
            {
                base.CopyTo(array, arrayIndex);
            }
        }

        public new void Add(T item)
        {
            lock (_obj)
            {
                // Count is read under the same lock, so the item lands at the current end even
                // when other threads are writing.
                base.InsertItem(Count, item);
            }
        }

        public new void Insert(int index, T item)
        {
            lock (_obj)
            {
                base.InsertItem(index, item);
            }
        }

        public new bool Remove(T item)
        {
            lock (_obj)
            {
                // Looking up and removing under one lock keeps the found index valid; a missing
                // item returns false and raises nothing.
                var index = base.IndexOf(item);
                if (index < 0)
                {
                    return false;
                }
                base.RemoveItem(index);
                return true;
            }
        }

        public new void RemoveAt(int index)
        {
            lock (_obj)
            {
                base.RemoveItem(index);
            }
        }

        public new void Clear()
        {
            lock (_obj)
            {
                base.ClearItems();
            }
        }

        public new void Move(int oldIndex, int newIndex)
        {
            lock (_obj)
            {
                base.MoveItem(oldIndex, newIndex);
            }
        }

        /// <summary>
        /// A foreach over this type binds to this method and walks a copy, so changes made during
        /// the loop are not seen and do not break it.
        /// </summary>
        public new IEnumerator<T> GetEnumerator()
        {
            lock (_obj)
            {
                // 返回快照，防止枚举过程中被修改
                return new List<T>(Items).GetEnumerator();
            }
        }
        #endregion

        #region 额外实用方法
        public List<T> ToList()
        {
            lock (_obj)
            {
                return new List<T>(Items);
            }
        }

        public T[] ToArray()
        {
            lock (_obj)
            {
                return new List<T>(Items).ToArray();
            }
        }

        /// <summary>
        /// The action runs on the snapshot after the lock is released, so it may change the
        /// collection without holding up other threads; items removed meanwhile are still visited.
        /// </summary>
        public void ForEach(Action<T> action)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            List<T> snapshot;
            lock (_obj)
            {
                snapshot = new List<T>(Items);
            }
            
            foreach (var item in snapshot)
            {
                action(item);
            }
        }
        #endregion

        #region 接口批量操作
        public void AddRange(IList<T> items)
        {
            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }

            // The source is copied before _obj is taken, and another instance of this class is
            // copied through its own ToList, so its lock is released first; passing this
            // collection itself works because the loop walks the copy.
            var snapshot = items is ObservableCollectionThreadSafe<T> tcs ? tcs.ToList() : new List<T>(items);

            lock (_obj)
            {
                RunBatch(() =>
                {
                    foreach (var item in snapshot)
                    {
                        InsertItem(Count, item);
                    }
                });
            }
        }

        public void InsertRange(int index, IList<T> items)
        {
            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }

            var snapshot = items is ObservableCollectionThreadSafe<T> tcs ? tcs.ToList() : new List<T>(items);

            lock (_obj)
            {
                // Checked under the lock because Count can change between calls; an index equal to
                // Count appends.
                if (index < 0 || index > Count)
                {
                    throw new ArgumentOutOfRangeException(nameof(index));
                }

                RunBatch(() =>
                {
                    // Incrementing the index keeps the source order, e.g. inserting [a, b] at 1
                    // into [x, y] gives [x, a, b, y].
                    var insertIndex = index;
                    foreach (var item in snapshot)
                    {
                        InsertItem(insertIndex++, item);
                    }
                });
            }
        }

        public void ReplaceAll(IEnumerable<T> items)
        {
            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }

            var snapshot = items is ObservableCollectionThreadSafe<T> tcs ? tcs.ToList() : new List<T>(items);

            lock (_obj)
            {
                // An empty-to-empty replace returns without a Reset; any other case clears and
                // refills within one batch.
                if (Count == 0 && snapshot.Count == 0)
                {
                    return;
                }

                RunBatch(() =>
                {
                    ClearItems();
                    foreach (var item in snapshot)
                    {
                        InsertItem(Count, item);
                    }
                });
            }
        }

        public IList<T> GetRange(int start, int length)
        {
            lock (_obj)
            {
                // start may equal Count, which gives an empty result.
                if (start < 0 || start > Count)
                {
                    throw new ArgumentOutOfRangeException(nameof(start));
                }
                if (length < 0)
                {
                    throw new ArgumentOutOfRangeException(nameof(length));
                }

                var result = new List<T>();

                // length is clamped to what remains: Count 5, start 3, length 10 gives end 3 +
                // min(10, 2) = 5, copying items 3 and 4, so end never exceeds Count.
                var end = start + Math.Min(length, Count - start);

                for (var i = start; i < end; i++)
                {
                    result.Add(this[i]);
                }

                return result;
            }
        }

        public void RemoveRange(int start, int length)
        {
            lock (_obj)
            {
                if (start < 0 || start > Count)
                {
                    throw new ArgumentOutOfRangeException(nameof(start));
                }

                if (length < 0)
                {
                    throw new ArgumentOutOfRangeException(nameof(length));
                }

                var end = start + Math.Min(length, Count - start);

                RunBatch(() =>
                {
                    // Removing from the end backward keeps the indices still to be removed from
                    // shifting: Count 5, start 1, length 2 gives end 3 and removes index 2, then
                    // index 1. With length 0 nothing is removed and the batch raises no
                    // notifications.
                    for (int i = end - 1; i >= start; i--)
                    {
                        RemoveItem(i);
                    }
                });
            }
        }
        #endregion

        #region 显式接口实现（完整覆盖 IList<T>）
        int ICollection<T>.Count => Count;

        bool ICollection<T>.IsReadOnly => false;
        void ICollection<T>.Add(T item) => Add(item);
        void ICollection<T>.Clear() => Clear();
        bool ICollection<T>.Contains(T item) => Contains(item);
        void ICollection<T>.CopyTo(T[] array, int arrayIndex) => CopyTo(array, arrayIndex);
        bool ICollection<T>.Remove(T item) => Remove(item);

        System.Collections.Generic.IEnumerator<T> System.Collections.Generic.IEnumerable<T>.GetEnumerator() => GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();

        int IList<T>.IndexOf(T item) => IndexOf(item);
        void IList<T>.Insert(int index, T item) => Insert(index, item);
        void IList<T>.RemoveAt(int index) => RemoveAt(index);
        T IList<T>.this[int index]
        {
            get => this[index];
            set => this[index] = value;
        }
        #endregion

        #region 显式接口实现（完整覆盖 IList）
        bool System.Collections.IList.IsReadOnly => false;
        bool System.Collections.IList.IsFixedSize => false;
        /// <summary>
        /// Count - 1 is read under the same lock, so it is the index just filled; a value that is
        /// not a T makes the cast throw.
        /// </summary>
        int System.Collections.IList.Add(object? value)
        {
            lock (_obj)
            {
                base.InsertItem(Count, (T)value!);
                return Count - 1;
            }
        }
        void System.Collections.IList.Clear() => Clear();

        /// <summary>
        /// IsCompatibleObject screens out values of another type first, so Contains gives false,
        /// IndexOf gives -1 and Remove does nothing rather than throwing.
        /// </summary>
        bool System.Collections.IList.Contains(object? value) => IsCompatibleObject(value) && Contains((T)value!);
        int System.Collections.IList.IndexOf(object? value) => IsCompatibleObject(value) ? IndexOf((T)value!) : -1;
        void System.Collections.IList.Insert(int index, object? value) => Insert(index, (T)value!);
        void System.Collections.IList.Remove(object? value)
        {
            if (IsCompatibleObject(value))
            {
                Remove((T)value!);
            }
        }
        void System.Collections.IList.RemoveAt(int index) => RemoveAt(index);
        object? System.Collections.IList.this[int index]
        {
            get => this[index];
            set => this[index] = (T)value!;
        }
        #endregion

        #region 显式接口实现（完整覆盖 ICollection）
        /// <summary>
        /// Reports itself as synchronized and returns _obj as SyncRoot, so outside code that locks
        /// SyncRoot excludes this collection's own operations.
        /// </summary>
        bool System.Collections.ICollection.IsSynchronized => true;
        object? System.Collections.ICollection.SyncRoot => _obj;
        void System.Collections.ICollection.CopyTo(Array array, int index)
        {
            // Copies the underlying list through its non-generic CopyTo while holding the lock, so
            // the array receives one consistent state.
            lock (_obj)
            {
                ((System.Collections.ICollection)Items).CopyTo(array, index);
            }
        }
        #endregion

        /// <summary>
        /// null counts as a T only when default(T) is null, that is, when T is a reference or
        /// nullable type; for other value types null is rejected.
        /// </summary>
        private static bool IsCompatibleObject(object? value) => value is T || (value == null && default(T) == null);
    }
}
