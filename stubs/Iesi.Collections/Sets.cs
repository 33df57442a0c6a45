// Stand-in for the old untyped Iesi.Collections (1.x) sets, which no registry serves any more.
// It lives in the NAssess.Stubs assembly: NHibernate 5 needs the served Iesi.Collections 4 assembly.
using System.Collections;
using System.Collections.Generic;

namespace Iesi.Collections {
	/// <summary>An untyped set. It is also a set of object, so that NHibernate can hold it.</summary>
	public interface ISet : ICollection, ICollection<object> {
		new bool Add(object o);
		new bool Contains(object o);
		new bool Remove(object o);
		new void Clear();
		new int Count { get; }
	}

	/// <summary>A set that keeps the order its members were added in.</summary>
	public class ListSet : ISet {
		private readonly List<object> items = new List<object>();

		public bool Add(object o) {
			if (items.Contains(o)) return false;
			items.Add(o);
			return true;
		}

		public bool Contains(object o) {
			return items.Contains(o);
		}

		public bool Remove(object o) {
			return items.Remove(o);
		}

		public void Clear() {
			items.Clear();
		}

		public int Count {
			get { return items.Count; }
		}

		void ICollection<object>.Add(object o) {
			Add(o);
		}

		bool ICollection<object>.IsReadOnly {
			get { return false; }
		}

		public void CopyTo(object[] array, int index) {
			items.CopyTo(array, index);
		}

		void ICollection.CopyTo(System.Array array, int index) {
			((ICollection)items).CopyTo(array, index);
		}

		bool ICollection.IsSynchronized {
			get { return false; }
		}

		object ICollection.SyncRoot {
			get { return this; }
		}

		public IEnumerator<object> GetEnumerator() {
			return items.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator() {
			return items.GetEnumerator();
		}
	}

	/// <summary>A set with no particular order.</summary>
	public class HashedSet : ListSet {
	}
}
