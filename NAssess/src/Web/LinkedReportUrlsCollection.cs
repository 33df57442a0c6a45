using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Web.UI;
using System.Xml.Serialization;

namespace NAssess.Web {
	[
	Editor(typeof(CollectionEditor), typeof(System.Drawing.Design.UITypeEditor))
	]
	public sealed class LinkedReportUrlsCollection : IStateManager, System.Collections.IList {
		/// <summary>
		/// LoadViewState replaces this list wholesale when it gets the full form of saved state.
		/// </summary>
		protected ArrayList list = new ArrayList();
		private bool isTrackingViewState;
		/// <summary>
		/// Set when items are inserted, replaced, removed or cleared while tracking. Then
		/// SaveViewState writes every item in order, because index-keyed changes would no longer
		/// match the items' positions.
		/// </summary>
		private bool saveAll;

		internal LinkedReportUrlsCollection() {
		}
		
		// Methods -- IList Interface
		// ==========================
		// An index based collection should implement at least the IList
		// interface and the signature of the methods must be:
		//
		// public CollectionTypeName this[int index]{get;set;}
		// public int Add(CollectionTypeName item)
		// public bool Contains(CollectionTypeName item)
		// public int IndexOf(CollectionTypeName item)
		// public void Remove(CollectionTypeName item)
		// public void Insert(int index, CollectionTypeName item)
		// public void RemoveAt(int index)
		// Collection items can also be accessed from a command or
		// as a data source for a control.
		
		public LinkedReportUrl this[int index] {
			get { return (LinkedReportUrl)list[index]; }
			set {
				list[index] = value;
				if(((IStateManager)this).IsTrackingViewState) {
					((IStateManager)value).TrackViewState();
					// The new item's values may have been set before tracking, so only a full save
					// keeps them.
					saveAll = true;
				}
			}
		}
		
		public bool Contains(LinkedReportUrl item) {
			return(list.Contains(item));
		}
		
		public int IndexOf(LinkedReportUrl item) {
			if(item == null) {
				throw new ArgumentNullException("item");
			}
			return(list.IndexOf(item));
		}

		public int Add(LinkedReportUrl item) {
			if(item == null) {
				throw new ArgumentNullException("item");
			}
			int i = list.Add(item);
			if(((IStateManager)this).IsTrackingViewState) {
				((IStateManager)item).TrackViewState();
				// Appending moves no earlier index, so the index-keyed form still works. Dirtying
				// the item saves the values it got before tracking.
				item.SetDirty();
			}
			return(i);
		}

		public void Insert(int index, LinkedReportUrl item) {
			if(item == null) {
				throw new ArgumentNullException("item");
			}
			list.Insert(index, item);
			if(((IStateManager)this).IsTrackingViewState) {
				((IStateManager)item).TrackViewState();
				// Inserting shifts the later items' indexes, so the saved states must cover the
				// whole list.
				saveAll = true;
			}
		}
		
		public void Remove(LinkedReportUrl item) {
			if(item == null) {
				throw new ArgumentNullException("item");
			}
			list.Remove(item);
			if(((IStateManager)this).IsTrackingViewState) {
				saveAll = true;
			}
		}

		// Implements IStateManager Interface
		// ==================================

		// Methods
		// -------
		void IStateManager.TrackViewState() {
			isTrackingViewState = true;
			// If there are any LinkedReportUrl objects
			// you need to track their viewstate too
			foreach(LinkedReportUrl item in list) {
				((IStateManager)item).TrackViewState();
			}
		}

		// Properties
		// ----------
		bool IStateManager.IsTrackingViewState {
			get{ return(isTrackingViewState);}
		}

		// State Handling Methods
		//----------------------
		object IStateManager.SaveViewState() {
			if(saveAll) {
				ArrayList savedStates = new ArrayList(Count);
				// Loops the LinkedReportUrl array and calls
				// it's save viewstate method
				foreach(LinkedReportUrl item in this) {
					// A full save carries every value of every item, because loading rebuilds each
					// item from nothing.
					item.SetDirty();	// Forces the SaveViewState
					savedStates.Add(((IStateManager)item).SaveViewState());
				}
				if(savedStates.Count > 0) {
					return savedStates;
				}
				// An empty list saves as null, and loading null leaves the collection as it is.
				return null;
			}
			else {
				// Partial form: a Pair of item indexes and their states, holding only the items
				// that changed. For example, if only item 2 changed, this is Pair([2], [state of
				// 2]).
				ArrayList idxArray = new ArrayList();
				ArrayList stateArray = new ArrayList();
				for(int idx = 0; idx < Count; idx++) {
					LinkedReportUrl item = this[idx];
					object state = ((IStateManager)item).SaveViewState();
					if(state != null) {
						stateArray.Add(state);
						idxArray.Add(idx);
					}
				}
				if(idxArray.Count > 0) {
					return new Pair(idxArray, stateArray);
				}
				return null;
			}
		}

		void IStateManager.LoadViewState(object savedState) {
			if(savedState == null) {
				return;
			}
			// An ArrayList means the full form; anything else is taken to be the partial Pair.
			ArrayList savedStates = savedState as ArrayList;
			if(savedStates != null) {
				// Keeps the rebuilt list saved in full form on later requests.
				saveAll = true;

				// Create enough items for the state array
				list = new ArrayList(savedStates.Count);
				
				// Load and add the items to the collection
				foreach(object item in savedStates){
					LinkedReportUrl entity = new LinkedReportUrl();
					// Add comes before LoadViewState. If tracking is on, Add tracks and dirties
					// the item first, so the loaded values count as changed.
					Add(entity);
					((IStateManager)entity).LoadViewState(item);
				}
			}
			else {
				// Unpack the states
				Pair p = (Pair)savedState;
				ArrayList idxArray = (ArrayList)p.First;
				savedStates = (ArrayList)p.Second;
				
				for(int idx = 0; idx < idxArray.Count; idx++){
					int index = (int)idxArray[idx];
					// An index past the current items makes a new item at the end.
					if(index < Count) {
						((IStateManager)this[index]).LoadViewState(savedStates[idx]);
					}
					else {
						// This code is the same as the first block
						LinkedReportUrl entity = new LinkedReportUrl();
						Add(entity);
						((IStateManager)entity).LoadViewState(savedStates[idx]);
					}
				}
			}
		}

		// IList implementation
		// --------------------
		bool IList.IsReadOnly {
			get {
				return false;
			}
		}
		bool IList.IsFixedSize {
			get {
				return false;
			}
		}
		object IList.this[int index] {
			get { return this[index]; }
			set { this[index] = (LinkedReportUrl)value; }
		}

		public void RemoveAt(int index) {
			list.RemoveAt(index);
			if(((IStateManager)this).IsTrackingViewState) {
				saveAll = true;
			}
		}
		void IList.Insert(int index, object item) {
			Insert(index, (LinkedReportUrl)item);
		}
		void IList.Remove(object item) {
			Remove((LinkedReportUrl)item);
		}
		bool IList.Contains(object item) {
			return(Contains((LinkedReportUrl)item));
		}

		public void Clear() {
			list.Clear();
			if(((IStateManager)this).IsTrackingViewState) {
				saveAll = true;
			}
		}
		int IList.IndexOf(object item) {
			return IndexOf((LinkedReportUrl)item);
		}
		int IList.Add(object item) {
			return(Add((LinkedReportUrl)item));
		}

		// ICollection implementation
		// --------------------------
		public bool IsSynchronized {
			get {
				return list.IsSynchronized;
			}
		}
		public int Count {
			get {
				return list.Count;
			}
		}

		public void CopyTo(Array array, int index) {
			list.CopyTo(array, index);
		}
		public object SyncRoot {
			get {
				return list.SyncRoot;
			}
		}

		// IEnumerable implementation
		// --------------------------
		// This implementation simply invokes the implementation of the underlying
		// ArrayList.
		public System.Collections.IEnumerator GetEnumerator() {
			return list.GetEnumerator();
		}
	}
}
