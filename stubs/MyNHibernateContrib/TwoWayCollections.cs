// Stand-in for MyNHibernateContrib.TwoWayCollections (not served by any registry):
// collections that keep a child's reference to its parent in step with the parent's collection.
using System.Collections;
using System.Collections.Generic;
using Iesi.Collections;

namespace MyNHibernateContrib.TwoWayCollections {
	public interface IParentReferencingNode<TChild, TParent> {
		TParent Parent { get; set; }
	}

	public interface IReferenceableParent<TChild, TParent> {
		ITwoWayCollection<TChild, TParent> ContainingCollection { get; }
	}

	public interface ITwoWayCollection<TChild, TParent> : ICollection<TChild> {
	}

	/// <summary>The bookkeeping both two-way collections share over an untyped backing collection.</summary>
	public abstract class TwoWayCollection<TChild, TParent> : ITwoWayCollection<TChild, TParent>
		where TChild : class, IParentReferencingNode<TChild, TParent>
		where TParent : class, IReferenceableParent<TChild, TParent> {
		protected readonly TParent Owner;

		protected TwoWayCollection(TParent owner) {
			Owner = owner;
		}

		protected abstract ICollection Inner { get; }
		protected abstract void InnerAdd(TChild item);
		protected abstract void InnerRemove(TChild item);

		/// <summary>Adds the child, taking it out of its former parent's collection.</summary>
		public void Add(TChild item) {
			TParent former = item.Parent;
			if (former != null && !ReferenceEquals(former, Owner)) former.ContainingCollection.Remove(item);
			if (!Contains(item)) InnerAdd(item);
			item.Parent = Owner;
		}

		public bool Remove(TChild item) {
			if (!Contains(item)) return false;
			InnerRemove(item);
			if (ReferenceEquals(item.Parent, Owner)) item.Parent = null;
			return true;
		}

		public void Clear() {
			foreach (TChild item in new List<TChild>(this)) Remove(item);
		}

		public abstract bool Contains(TChild item);

		public int Count {
			get { return Inner.Count; }
		}

		public bool IsReadOnly {
			get { return false; }
		}

		public void CopyTo(TChild[] array, int arrayIndex) {
			Inner.CopyTo(array, arrayIndex);
		}

		public IEnumerator<TChild> GetEnumerator() {
			foreach (TChild item in Inner) yield return item;
		}

		IEnumerator IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}
	}

	public class TwoWayList<TChild, TParent> : TwoWayCollection<TChild, TParent>, IList<TChild>
		where TChild : class, IParentReferencingNode<TChild, TParent>
		where TParent : class, IReferenceableParent<TChild, TParent> {
		private readonly IList list;

		public TwoWayList(TParent owner, IList list) : base(owner) {
			this.list = list;
		}

		protected override ICollection Inner {
			get { return list; }
		}

		protected override void InnerAdd(TChild item) {
			list.Add(item);
		}

		protected override void InnerRemove(TChild item) {
			list.Remove(item);
		}

		public override bool Contains(TChild item) {
			return list.Contains(item);
		}

		public int IndexOf(TChild item) {
			return list.IndexOf(item);
		}

		public void Insert(int index, TChild item) {
			Add(item);
			list.Remove(item);
			list.Insert(index, item);
		}

		public void RemoveAt(int index) {
			Remove(this[index]);
		}

		public TChild this[int index] {
			get { return (TChild)list[index]; }
			set {
				RemoveAt(index);
				Insert(index, value);
			}
		}
	}

	public class TwoWaySet<TChild, TParent> : TwoWayCollection<TChild, TParent>
		where TChild : class, IParentReferencingNode<TChild, TParent>
		where TParent : class, IReferenceableParent<TChild, TParent> {
		private readonly ISet set;

		public TwoWaySet(TParent owner, ISet set) : base(owner) {
			this.set = set;
		}

		protected override ICollection Inner {
			get { return set; }
		}

		protected override void InnerAdd(TChild item) {
			set.Add(item);
		}

		protected override void InnerRemove(TChild item) {
			set.Remove(item);
		}

		public override bool Contains(TChild item) {
			return set.Contains(item);
		}
	}
}
