using System;
using Iesi.Collections;
using MyNHibernateContrib.TwoWayCollections;

namespace NAssess.FollowUp {
	/// <summary>
	/// A pool of incentives that participants receive, either each one
	/// (<see cref="IncentiveStyles.Guaranteed"/>) or by lottery.
	/// </summary>
	public class IncentiveCollection : IReferenceableParent<Incentive, IncentiveCollection>,
		IParentReferencingNode<IncentiveCollection, IncentiveEmail> {
		private int id;
		/// <summary>
		/// Starts at 2, the lowest value the setter accepts.
		/// </summary>
		private int lotteryOdds = 2;
		private IncentiveStyles style;
		private IncentiveEmail email;
		private ISet incentivesSet;
		private TwoWaySet<Incentive, IncentiveCollection> incentives;

		public virtual int Id {
			get { return id; }
			protected set { id = value; }
		}

		/// <summary>The odds against winning the lottery: one in this many.</summary>
		public virtual int LotteryOdds {
			get { return lotteryOdds; }
			set {
				// A value of 2 means one chance in two. Values below that, including a certain win
				// at 1, are rejected.
				if (value < 2) throw new ArgumentOutOfRangeException("value", value, "Lottery odds must be at least one in two.");
				lotteryOdds = value;
			}
		}

		public virtual IncentiveStyles Style {
			get { return style; }
			set { style = value; }
		}

		/// <summary>The e-mail that sends an incentive of this pool to its participant.</summary>
		public virtual IncentiveEmail Email {
			get { return email; }
			set {
				// The field is never assigned here. It changes only through the explicit Parent
				// setter below. Setting null when no e-mail is set returns at this line.
				if (email == value) return;
				if (value != null) value.IncentivePools.Add(this);
				else email.IncentivePools.Remove(this);
			}
		}

		protected virtual ISet IncentivesSet {
			get {
				if (incentivesSet == null) incentivesSet = new HashedSet();
				return incentivesSet;
			}
			set {
				incentivesSet = value;
				// Drops the wrapper so Incentives rebuilds around the new set.
				incentives = null;
			}
		}

		public virtual TwoWaySet<Incentive, IncentiveCollection> Incentives {
			get {
				if (incentives == null) incentives = new TwoWaySet<Incentive, IncentiveCollection>(this, IncentivesSet);
				return incentives;
			}
		}

		/// <summary>The number of the pool's incentives that no event tracker holds yet.</summary>
		public virtual int Count {
			get {
				// Counts only unassigned incentives and walks the whole set on every call.
				int count = 0;
				foreach (Incentive incentive in Incentives)
					if (incentive.EventTracker == null) count++;
				return count;
			}
		}

		public virtual bool Contains(Incentive incentive) {
			return Incentives.Contains(incentive);
		}

		/// <summary>Asks the manager for an incentive of this pool that no participant has yet.</summary>
		public virtual Incentive FindUnassignedIncentive(INAssessManager mgr) {
			if (mgr == null) throw new ArgumentNullException("mgr");
			return mgr.FindUnassignedIncentive(this);
		}

		ITwoWayCollection<Incentive, IncentiveCollection> IReferenceableParent<Incentive, IncentiveCollection>.ContainingCollection {
			get { return Incentives; }
		}

		IncentiveEmail IParentReferencingNode<IncentiveCollection, IncentiveEmail>.Parent {
			get { return email; }
			set { email = value; }
		}

		public override bool Equals(object obj) {
			IncentiveCollection other = obj as IncentiveCollection;
			if (other == null) return false;
			// Unsaved pools are equal only to themselves, and saved ones are equal by Id. The hash
			// changes once the Id is assigned.
			if (Id == 0 && other.Id == 0) return ReferenceEquals(this, other);
			return Id == other.Id;
		}

		public override int GetHashCode() {
			return Id == 0 ? base.GetHashCode() : (typeof(IncentiveCollection).FullName + "#" + Id).GetHashCode();
		}
	}
}
