// Stand-in for MyNHibernateContrib.GenericCollections (not served by any registry):
// a typed dictionary view over the untyped dictionary that NHibernate fills.
using System.Collections;
using System.Collections.Generic;

namespace MyNHibernateContrib.GenericCollections {
	public class IDictionaryWrapper<TKey, TValue> : IDictionary<TKey, TValue> {
		private readonly IDictionary dictionary;

		public IDictionaryWrapper(IDictionary dictionary) {
			this.dictionary = dictionary;
		}

		public TValue this[TKey key] {
			// A missing key reads as default(TValue) in this stub, where the
			// IDictionary<TKey,TValue> contract throws KeyNotFoundException.
			get { return dictionary.Contains(key) ? (TValue)dictionary[key] : default(TValue); }
			set { dictionary[key] = value; }
		}

		public ICollection<TKey> Keys {
			get { return new List<TKey>(Enumerate<TKey>(dictionary.Keys)); }
		}

		public ICollection<TValue> Values {
			get { return new List<TValue>(Enumerate<TValue>(dictionary.Values)); }
		}

		public int Count {
			get { return dictionary.Count; }
		}

		public bool IsReadOnly {
			get { return dictionary.IsReadOnly; }
		}

		public void Add(TKey key, TValue value) {
			dictionary.Add(key, value);
		}

		public void Add(KeyValuePair<TKey, TValue> item) {
			dictionary.Add(item.Key, item.Value);
		}

		public void Clear() {
			dictionary.Clear();
		}

		public bool Contains(KeyValuePair<TKey, TValue> item) {
			return dictionary.Contains(item.Key) && Equals(dictionary[item.Key], item.Value);
		}

		public bool ContainsKey(TKey key) {
			return dictionary.Contains(key);
		}

		public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex) {
			// There is no null or space check, so a short array throws IndexOutOfRangeException
			// instead of the ArgumentException that the ICollection<T> contract names.
			foreach (KeyValuePair<TKey, TValue> pair in this) array[arrayIndex++] = pair;
		}

		public bool Remove(TKey key) {
			if (!dictionary.Contains(key)) return false;
			dictionary.Remove(key);
			return true;
		}

		public bool Remove(KeyValuePair<TKey, TValue> item) {
			return Contains(item) && Remove(item.Key);
		}

		public bool TryGetValue(TKey key, out TValue value) {
			value = this[key];
			return dictionary.Contains(key);
		}

		public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() {
			foreach (DictionaryEntry entry in dictionary)
				yield return new KeyValuePair<TKey, TValue>((TKey)entry.Key, (TValue)entry.Value);
		}

		IEnumerator IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}

		private static IEnumerable<T> Enumerate<T>(ICollection items) {
			foreach (object item in items) yield return (T)item;
		}
	}
}
