/*
 * Holds an incentive's persisted Id and links it to two parents, an EventTracker and an
 * IncentiveCollection, each of which can read and set that link through its own explicit Parent
 * property. Equality and hashing depend only on Id, with unsaved objects (Id 0) falling back to
 * instance identity.
 */
using System.Reflection;
using NAssess.Evaluating;
using NAssess.Reporting;
using MyNHibernateContrib.TwoWayCollections;

namespace NAssess.FollowUp {
	public class Incentive :
		IParentReferencingNode<Incentive, EventTracker>,
		IParentReferencingNode<Incentive, IncentiveCollection> {
			
		#region Private instance Variables
		private int id;
		private IncentiveCollection pool;
		private EventTracker eventTracker;
		#endregion
			
		#region Properties
		public int Id {
			get { return id; }
			private set { id = value; }
		}

		virtual public IncentiveCollection Pool {
			get { return pool; }
			set {
				pool = value;
			}
		}

		virtual public EventTracker EventTracker {
			get {
				return eventTracker;
			}
			private set {
				eventTracker = value;
			}
		}
		
		#endregion
		#region Hashing
		
		// Can't override the == and != operators, since NHibernate uses them for special things.
		public override bool Equals(object obj) {
			Incentive other = obj as Incentive;
			if (other == null) {
				return false;
			}
			// When both Ids are 0, only the same instance counts as equal, so two distinct unsaved
			// incentives are never merged.
			if (this.Id == 0 && other.Id == 0) {
				return ((object)this == (object)other);
			}
			return this.Id == other.Id;
		}

		public override int GetHashCode() {
			if (this.Id == 0) {
				return base.GetHashCode();
			}
			// Equal nonzero Ids give equal hashes; for example, Id 7 hashes the string
			// "NAssess.FollowUp.Incentive#7".
			return (MethodBase.GetCurrentMethod().DeclaringType.FullName
				+ "#" + this.Id).GetHashCode();
		}

		#endregion	
		#region IParentReferencingNode<Incentive,EventTracker> Members

		EventTracker IParentReferencingNode<Incentive, EventTracker>.Parent {
			get { return eventTracker; }
			set { eventTracker = value; }
		}

		#endregion

		#region IParentReferencingNode<Incentive,IncentiveCollection> Members

		/// <summary>
		/// Unlike the EventTracker parent, this goes through the Pool property.
		/// </summary>
		IncentiveCollection IParentReferencingNode<Incentive, IncentiveCollection>.Parent {
			get { return Pool; }
			set { Pool = value; }
		}

		#endregion
	}
}
