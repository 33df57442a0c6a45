/*
 * Lets NHibernate persist properties declared as an untyped IDictionary or Iesi ISet. Each
 * IUserCollectionType creates an empty or wrapping persistent collection for a session and builds
 * plain in-memory instances. Its ReplaceElements clears the target and copies in every element of
 * the original. The private Map and Set subclass NHibernate's generic persistent collections and
 * add the untyped interfaces, so the mapped property can hold them directly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MyNHibernateContrib.GenericCollections;
using NHibernate.Collection;
using NHibernate.Collection.Generic;
using NHibernate.Engine;
using NHibernate.Persister.Collection;
using NHibernate.UserTypes;
using UntypedSetBase = Iesi.Collections.ISet;

namespace NAssess.Persistence {
	/// <summary>
	/// Maps an untyped <see cref="IDictionary"/> (which NHibernate 5 refuses as a map):
	/// name it in the map's collection-type.
	/// </summary>
	public class UntypedMapType : IUserCollectionType {
		public IPersistentCollection Instantiate(ISessionImplementor session, ICollectionPersister persister) => new Map(session);
		public IPersistentCollection Wrap(ISessionImplementor session, object collection) => new Map(session, new IDictionaryWrapper<object, object>((IDictionary)collection));
		public object Instantiate(int anticipatedSize) => new Dictionary<object, object>();
		public IEnumerable GetElements(object collection) => ((IDictionary)collection).Values;
		public bool Contains(object collection, object entity) => IndexOf(collection, entity) != null;

		/// <summary>
		/// Scans the entries in order and returns the key of the first value equal to entity; null
		/// means not found, which Contains relies on.
		/// </summary>
		public object IndexOf(object collection, object entity) {
			foreach (DictionaryEntry entry in (IDictionary)collection) if (Equals(entry.Value, entity)) return entry.Key;
			return null;
		}

		/// <summary>
		/// The target is cleared first, so entries absent from the original are dropped rather than
		/// kept.
		/// </summary>
		public object ReplaceElements(object original, object target, ICollectionPersister persister, object owner, IDictionary copyCache, ISessionImplementor session) {
			IDictionary result = (IDictionary)target;
			result.Clear();
			foreach (DictionaryEntry entry in (IDictionary)original) result[entry.Key] = entry.Value;
			return result;
		}

		/// <summary>NHibernate's map, seen also as an untyped dictionary (a missing key reads as null, setting null removes it).</summary>
		private class Map : PersistentGenericMap<object, object>, IDictionary {
			public Map(ISessionImplementor session) : base(session) {
			}

			public Map(ISessionImplementor session, IDictionary<object, object> map) : base(session, map) {
			}

			/// <summary>
			/// A missing key reads as null instead of throwing, and assigning null removes the key,
			/// so this indexer never stores a null value.
			/// </summary>
			object IDictionary.this[object key] {
				get { object value; return TryGetValue(key, out value) ? value : null; }
				set {
					if (value == null) Remove(key);
					else this[key] = value;
				}
			}

			/// <summary>
			/// Keys, Values and the enumerator work on copies, so these untyped views are
			/// snapshots, and the map may change while they are enumerated.
			/// </summary>
			ICollection IDictionary.Keys => new List<object>(Keys);
			ICollection IDictionary.Values => new List<object>(Values);
			bool IDictionary.IsFixedSize => false;
			bool IDictionary.Contains(object key) => ContainsKey(key);
			void IDictionary.Remove(object key) => Remove(key);
			IDictionaryEnumerator IDictionary.GetEnumerator() => ((IDictionary)new Dictionary<object, object>(this)).GetEnumerator();
		}
	}

	/// <summary>Maps an untyped <see cref="Iesi.Collections.ISet"/>: name it in the set's collection-type.</summary>
	public class UntypedSetType : IUserCollectionType {
		public IPersistentCollection Instantiate(ISessionImplementor session, ICollectionPersister persister) => new Set(session);
		public IPersistentCollection Wrap(ISessionImplementor session, object collection) => new Set(session, (IEnumerable<object>)collection);
		public object Instantiate(int anticipatedSize) => NewSet(new object[0]);
		public IEnumerable GetElements(object collection) => (IEnumerable)collection;
		public bool Contains(object collection, object entity) => ((ICollection<object>)collection).Contains(entity);
		/// <summary>
		/// A set has no positions, so no element ever has an index.
		/// </summary>
		public object IndexOf(object collection, object entity) => null;

		public object ReplaceElements(object original, object target, ICollectionPersister persister, object owner, IDictionary copyCache, ISessionImplementor session) {
			ICollection<object> result = (ICollection<object>)target;
			result.Clear();
			foreach (object item in (IEnumerable)original) result.Add(item);
			return result;
		}

		/// <summary>A set that finds its members by Equals alone: an entity's hash code changes once it is saved.</summary>
		private static ISet<object> NewSet(IEnumerable<object> items) => new HashSet<object>(items, new ByEquals());

		/// <summary>
		/// Every object hashes to zero, so all members share one bucket and each lookup falls to
		/// Equals; membership stays correct after an entity's hash code changes, at the cost of
		/// linear lookups.
		/// </summary>
		private class ByEquals : IEqualityComparer<object> {
			public new bool Equals(object x, object y) => object.Equals(x, y);
			public int GetHashCode(object obj) => 0;
		}

		/// <summary>NHibernate's set, seen also as an untyped set.</summary>
		private class Set : PersistentGenericSet<object>, UntypedSetBase {
			public Set(ISessionImplementor session) : base(session) {
			}

			/// <summary>
			/// The wrapped items are copied into a NewSet, so the persistent set uses the
			/// Equals-only comparer.
			/// </summary>
			public Set(ISessionImplementor session, IEnumerable<object> items) : base(session, NewSet(items)) {
			}

			/// <summary>
			/// Writes the items from index onward in enumeration order; an array that is too short
			/// makes SetValue throw.
			/// </summary>
			void ICollection.CopyTo(Array array, int index) {
				foreach (object item in this) array.SetValue(item, index++);
			}
		}
	}
}
