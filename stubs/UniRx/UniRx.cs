// Stand-in for the UniRx library: Tuple, ReactiveDictionary with ObserveAdd/ObserveReplace, and the operators
// the game calls, handing the work on to System.Reactive.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reactive.Subjects;
using Rx = System.Reactive.Linq.Observable;

namespace UniRx
{
    public static class Tuple
    {
        public static Tuple<T1, T2> Create<T1, T2>(T1 item1, T2 item2) { return new Tuple<T1, T2>(item1, item2); }
        public static Tuple<T1, T2, T3, T4> Create<T1, T2, T3, T4>(T1 item1, T2 item2, T3 item3, T4 item4) { return new Tuple<T1, T2, T3, T4>(item1, item2, item3, item4); }
    }
    public class Tuple<T1, T2> : System.Tuple<T1, T2>
    {
        public Tuple(T1 item1, T2 item2) : base(item1, item2) { }
    }
    public class Tuple<T1, T2, T3, T4> : System.Tuple<T1, T2, T3, T4>
    {
        public Tuple(T1 item1, T2 item2, T3 item3, T4 item4) : base(item1, item2, item3, item4) { }
    }

    public struct DictionaryAddEvent<TKey, TValue>
    {
        public TKey Key { get; private set; }
        public TValue Value { get; private set; }
        public DictionaryAddEvent(TKey key, TValue value) : this() { Key = key; Value = value; }
    }
    public struct DictionaryReplaceEvent<TKey, TValue>
    {
        public TKey Key { get; private set; }
        public TValue OldValue { get; private set; }
        public TValue NewValue { get; private set; }
        public DictionaryReplaceEvent(TKey key, TValue oldValue, TValue newValue) : this() { Key = key; OldValue = oldValue; NewValue = newValue; }
    }

    public class ReactiveDictionary<TKey, TValue> : IDictionary<TKey, TValue>
    {
        readonly Dictionary<TKey, TValue> inner = new Dictionary<TKey, TValue>();
        readonly Subject<DictionaryAddEvent<TKey, TValue>> added = new Subject<DictionaryAddEvent<TKey, TValue>>();
        readonly Subject<DictionaryReplaceEvent<TKey, TValue>> replaced = new Subject<DictionaryReplaceEvent<TKey, TValue>>();

        public TValue this[TKey key]
        {
            get { return inner[key]; }
            set
            {
                TValue old;
                if (inner.TryGetValue(key, out old)) { inner[key] = value; replaced.OnNext(new DictionaryReplaceEvent<TKey, TValue>(key, old, value)); }
                else Add(key, value);
            }
        }
        public void Add(TKey key, TValue value) { inner.Add(key, value); added.OnNext(new DictionaryAddEvent<TKey, TValue>(key, value)); }
        public int Count { get { return inner.Count; } }
        public ICollection<TKey> Keys { get { return inner.Keys; } }
        public ICollection<TValue> Values { get { return inner.Values; } }
        public bool ContainsKey(TKey key) { return inner.ContainsKey(key); }
        public bool Remove(TKey key) { return inner.Remove(key); }
        public bool TryGetValue(TKey key, out TValue value) { return inner.TryGetValue(key, out value); }
        public void Clear() { inner.Clear(); }
        public IObservable<DictionaryAddEvent<TKey, TValue>> ObserveAdd() { return added; }
        public IObservable<DictionaryReplaceEvent<TKey, TValue>> ObserveReplace() { return replaced; }
        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() { return inner.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return inner.GetEnumerator(); }
        ICollection<KeyValuePair<TKey, TValue>> C { get { return inner; } }
        bool ICollection<KeyValuePair<TKey, TValue>>.IsReadOnly { get { return false; } }
        void ICollection<KeyValuePair<TKey, TValue>>.Add(KeyValuePair<TKey, TValue> item) { Add(item.Key, item.Value); }
        bool ICollection<KeyValuePair<TKey, TValue>>.Contains(KeyValuePair<TKey, TValue> item) { return C.Contains(item); }
        void ICollection<KeyValuePair<TKey, TValue>>.CopyTo(KeyValuePair<TKey, TValue>[] array, int i) { C.CopyTo(array, i); }
        bool ICollection<KeyValuePair<TKey, TValue>>.Remove(KeyValuePair<TKey, TValue> item) { return C.Remove(item); }
    }

    public static class Observable
    {
        public static IObservable<TR> Select<T, TR>(this IObservable<T> source, Func<T, TR> selector) { return Rx.Select(source, selector); }
        public static IObservable<T> Where<T>(this IObservable<T> source, Func<T, bool> predicate) { return Rx.Where(source, predicate); }
        public static IObservable<T> First<T>(this IObservable<T> source) { return Rx.Take(source, 1); }
        public static IObservable<T> First<T>(this IObservable<T> source, Func<T, bool> predicate) { return Rx.Take(Rx.Where(source, predicate), 1); }
    }
}
