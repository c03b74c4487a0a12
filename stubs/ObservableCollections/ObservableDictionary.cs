// Stand-in for ObservableCollections: a dictionary that reports additions as an R3 observable.
using System;
using System.Collections.Generic;
using R3;

namespace ObservableCollections
{
    public readonly struct DictionaryAddEvent<TKey, TValue>
    {
        public readonly TKey Key;
        public readonly TValue Value;

        public DictionaryAddEvent(TKey key, TValue value) => (Key, Value) = (key, value);
    }

    public class ObservableDictionary<TKey, TValue>
    {
        private readonly Dictionary<TKey, TValue> _items = new();

        internal event Action<DictionaryAddEvent<TKey, TValue>> Added;

        public TValue this[TKey key] => _items[key];

        public void Add(TKey key, TValue value)
        {
            _items.Add(key, value);
            Added?.Invoke(new(key, value));
        }

        /// <summary>
        /// Removal raises no event in this stub, whereas the ObservableCollections dictionary
        /// notifies observers of removes.
        /// </summary>
        public bool Remove(TKey key) => _items.Remove(key);
    }

    public static class ObservableCollectionR3Extensions
    {
        public static Observable<DictionaryAddEvent<TKey, TValue>> ObserveDictionaryAdd<TKey, TValue>(this ObservableDictionary<TKey, TValue> dictionary) =>
            Observable.FromEvent<DictionaryAddEvent<TKey, TValue>>(h => dictionary.Added += h, h => dictionary.Added -= h);
    }
}
