/*
 * Tracks one evaluation's progress through a study's sequence of events. The tracker is a child of
 * both a Study and an Evaluation and the parent of its EventTrackers. Events sit in a raw list
 * wrapped by a two-way list that links each child back to this tracker. AddNextEvent appends the
 * study event at the next index, and only after the previous event is completed. The last event,
 * when active, is the active event. Equality and hashing follow Id once it is nonzero.
 */
namespace NAssess.FollowUp
{
	using System;
	using System.Collections;
	using MyNHibernateContrib.GenericCollections;
	using MyNHibernateContrib.TwoWayCollections;
	using NAssess.Evaluating;

	public class EvaluationTracker : IParentReferencingNode<EvaluationTracker, Study>,
		IParentReferencingNode<EvaluationTracker, Evaluation>,
		IReferenceableParent<EventTracker, EvaluationTracker>
	{
		#region Fields ................................................................................

		private  int                 id;
		private  Study               study;
		private  Evaluation          evaluation;
		/// <summary>
		/// Holds the raw list of events that the TrackedEvents wrapper stores into.
		/// </summary>
		private  IList               trackedEventsList;
		private  TwoWayList< EventTracker, EvaluationTracker > trackedEvents;
		private  bool                isClosed;

		#endregion

		#region Properties ............................................................................

		public virtual int Id
		{
			get { return this.id; }
			private set { this.id = value; }
		}

		public virtual Study Study
		{
			get { return this.study; }
			private set { this.study = value; }
		}

		public virtual Evaluation Evaluation
		{
			get { return this.evaluation; }
			private set { this.evaluation = value; }
		}

		/// <summary>
		/// Assigning a new list drops the cached wrapper, so the next TrackedEvents read wraps the
		/// new list instead of the old one.
		/// </summary>
		private IList TrackedEventsList
		{
			get 
			{
				if( this.trackedEventsList == null )
					this.trackedEventsList = new System.Collections.Generic.List<object>();
				return this.trackedEventsList;
			}
			set
			{
				this.trackedEventsList = value;
				this.trackedEvents = null;
			}
		}

		public virtual TwoWayList< EventTracker, EvaluationTracker > TrackedEvents
		{
			get 
			{
				if( this.trackedEvents == null )
					this.trackedEvents = new TwoWayList< EventTracker, EvaluationTracker >( this, this.TrackedEventsList );
				return this.trackedEvents;
			}
		}

		/// <summary>
		/// Only the last event is examined. An earlier event still marked Active is not returned.
		/// </summary>
		public EventTracker ActiveEvent
		{
			get
			{
				if ( this.TrackedEvents.Count == 0 )
					return null;
				EventTracker lastEvent = this.TrackedEvents[ this.TrackedEvents.Count - 1 ];
				if ( lastEvent.State == EventTrackerState.Active )
					return lastEvent;
				return null;
			}
		}

		public virtual bool IsClosed
		{
			get { return this.isClosed; }
			set { this.isClosed = value; }
		}

		#endregion

		#region Non-Public Methods ....................................................................

		protected internal virtual void AddNextEvent()
		{
			// Both parents must be set, because the next event comes from the Study and the link
			// to the Evaluation must already exist.
			if ( this.Evaluation == null || this.Study == null )
				throw new InvalidOperationException( "Cannot add first event until Evaluation and Study properties are set." );
			if ( this.TrackedEvents.Count > 0 )
				if ( ! this.TrackedEvents[ this.TrackedEvents.Count - 1 ].CompletedDate.HasValue )
					throw new InvalidOperationException( "Last added event must be completed before next event can be added." );
			// Example: with a TotalEventIterations of 3 and two events whose last has a completed
			// date, event index 2 is added. With three events, the call throws.
			if ( this.TrackedEvents.Count >= this.Study.TotalEventIterations )
				throw new InvalidOperationException( "Study has no more events." );
			// The current count is used as a zero-based index, so the nth event added corresponds
			// to study event n-1.
			StudyEvent studyEvent = this.Study.GetEvent( this.TrackedEvents.Count );
			this.TrackedEvents.Add( new EventTracker( studyEvent ) );
		}

		#endregion

		#region Equals, GetHashCode ...................................................................

		public override bool Equals(object obj)
		{
			EvaluationTracker other = obj as EvaluationTracker;
			if ( other == null )
			{
				return false;
			}
			if( this.Id == default( int ) && other.Id == default( int ) )
			{
				// With both Ids zero, this falls back to object.Equals, which is reference
				// equality.
				return base.Equals(obj);
			}
			else
			{
				return this.Id == other.Id;
			}
		}
		
		public override int GetHashCode()
		{
			if( this.Id == default( int ) )
				return base.GetHashCode();
			// The declaring type is always EvaluationTracker, and the Id is appended after '#'.
			// Equal nonzero Ids therefore give equal hashes, as Equals requires.
			return ( System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName 
				+ '#' + this.Id ).GetHashCode();
		}

		#endregion

		#region IParentReferencingNode<...> Members ...................................................

		/// <summary>
		/// These explicit implementations write the fields directly, bypassing the private property
		/// setters, so the two-way collection interfaces can set the parents.
		/// </summary>
		Study IParentReferencingNode<EvaluationTracker, Study>.Parent
		{
			get { return study; }
			set { study = value; }
		}

		Evaluation IParentReferencingNode<EvaluationTracker, Evaluation>.Parent
		{
			get { return evaluation; }
			set { evaluation = value; }
		}

		#endregion

		#region IReferenceableParent<...> Members .....................................................

		/// <summary>
		/// Hands the two-way list to the interface, so adding through it links each child to this
		/// tracker.
		/// </summary>
		ITwoWayCollection<EventTracker, EvaluationTracker> IReferenceableParent<EventTracker, EvaluationTracker>.ContainingCollection
		{
			get { return this.TrackedEvents; }
		}

		#endregion
	}
}
