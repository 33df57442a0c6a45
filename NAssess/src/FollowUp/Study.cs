using System;
using System.Collections;
using System.Collections.Generic;
using Iesi.Collections;
using MyNHibernateContrib.TwoWayCollections;
using NAssess.Evaluating;

namespace NAssess.FollowUp {
	/// <summary>
	/// A follow-up study: a series of events that the participants of qualifying
	/// evaluations are invited to over time.
	/// </summary>
	public abstract class Study : IReferenceableParent<EvaluationTracker, Study> {
		private int id;
		private string name;
		private string description;
		private DateTime? startDate;
		private DateTime? endDate;
		private bool isExclusive;
		private int priority;
		private IList<StudyEvent> events = new List<StudyEvent>();
		private ISet trackersSet;
		private TwoWaySet<EvaluationTracker, Study> trackers;
		private IDictionary<string, IncentiveCollection> incentivePools = new Dictionary<string, IncentiveCollection>();
		private IDictionary<string, InvitationEmail> invitationEmails = new Dictionary<string, InvitationEmail>();

		public virtual int Id {
			get { return id; }
			protected set { id = value; }
		}

		public virtual string Name {
			get { return name; }
			set { name = value; }
		}

		public virtual string Description {
			get { return description; }
			set { description = value; }
		}

		public virtual DateTime? StartDate {
			get { return startDate; }
			set { startDate = value; }
		}

		public virtual DateTime? EndDate {
			get { return endDate; }
			set { endDate = value; }
		}

		/// <summary>Whether an evaluation this study tracks may be tracked by no other study.</summary>
		public virtual bool IsExclusive {
			get { return isExclusive; }
			set { isExclusive = value; }
		}

		/// <summary>Among exclusive studies that an evaluation qualifies for, the one of highest priority tracks it.</summary>
		public virtual int Priority {
			get { return priority; }
			set { priority = value; }
		}

		public virtual IList<StudyEvent> Events {
			get { return events; }
			protected set { events = value; }
		}

		protected virtual ISet TrackersSet {
			get {
				if (trackersSet == null) trackersSet = new HashedSet();
				return trackersSet;
			}
			set {
				trackersSet = value;
				trackers = null;
			}
		}

		public virtual TwoWaySet<EvaluationTracker, Study> Trackers {
			get {
				if (trackers == null) trackers = new TwoWaySet<EvaluationTracker, Study>(this, TrackersSet);
				return trackers;
			}
		}

		public virtual IDictionary<string, IncentiveCollection> IncentivePools {
			get { return incentivePools; }
			protected set { incentivePools = value; }
		}

		/// <summary>The invitation e-mails by key (see <see cref="GetInvitationKey"/>); adding one makes this its study.</summary>
		public virtual IDictionary<string, InvitationEmail> InvitationEmails {
			// A new wrapper is created on every call, but all wrappers write to the same map and
			// set each e-mail's study.
			get { return new InvitationEmailsDictionary(this); }
		}

		protected virtual IDictionary<string, InvitationEmail> InvitationEmailsMap {
			get { return invitationEmails; }
			set { invitationEmails = value; }
		}

		/// <summary>Whether the evaluation qualifies for this study.</summary>
		public abstract bool Qualifies(Evaluation evaluation);

		/// <summary>The key in <see cref="InvitationEmails"/> of the e-mail that invites to the tracked event.</summary>
		public abstract string GetInvitationKey(EventTracker tracker);

		/// <summary>Whether a tracked participant still qualifies for the rest of the study.</summary>
		public virtual bool StillQualifies(EvaluationTracker tracker) {
			if (tracker == null) throw new ArgumentNullException("tracker");
			return Qualifies(tracker.Evaluation);
		}

		/// <summary>Starts tracking the evaluation, scheduling the first event; an evaluation already tracked keeps its tracker.</summary>
		public virtual EvaluationTracker Track(Evaluation evaluation) {
			if (evaluation == null) throw new ArgumentNullException("evaluation");
			foreach (EvaluationTracker existing in evaluation.FollowUps) {
				// Equals goes by Id, or by reference while unsaved. An evaluation gets at most one
				// tracker per study.
				if (Equals(existing.Study)) return existing;
			}
			// Neither Qualifies nor IsExclusive is checked here.
			EvaluationTracker tracker = new EvaluationTracker();
			Trackers.Add(tracker);
			evaluation.FollowUps.Add(tracker);
			tracker.AddNextEvent();
			return tracker;
		}

		/// <summary>The number of events a participant goes through, each event counting its repeats.</summary>
		public virtual int TotalEventIterations {
			get {
				int total = 0;
				// For example, events with Repeats 0 and 2 give 1 + 3 = 4 iterations.
				foreach (StudyEvent studyEvent in Events) total += studyEvent.Repeats + 1;
				return total;
			}
		}

		/// <summary>The event of the zero-based iteration, each event counting <see cref="StudyEvent.Repeats"/> + 1 iterations.</summary>
		public virtual StudyEvent GetEvent(int iteration) {
			// With Repeats 0 and 2, iteration 0 is the first event, 1 to 3 are the second, and 4
			// or any negative value throws.
			if (iteration >= 0) {
				int remaining = iteration;
				foreach (StudyEvent studyEvent in Events) {
					if (remaining <= studyEvent.Repeats) return studyEvent;
					remaining -= studyEvent.Repeats + 1;
				}
			}
			throw new ArgumentOutOfRangeException("iteration", iteration, "The study has no event at this iteration.");
		}

		/// <summary>Called when a participant completes a tracked event.</summary>
		protected internal virtual void OnEventCompleted(EventTracker tracker) {
		}

		ITwoWayCollection<EvaluationTracker, Study> IReferenceableParent<EvaluationTracker, Study>.ContainingCollection {
			get { return Trackers; }
		}

		public override bool Equals(object obj) {
			Study other = obj as Study;
			if (other == null) return false;
			if (Id == 0 && other.Id == 0) return ReferenceEquals(this, other);
			return Id == other.Id;
		}

		public override int GetHashCode() {
			return Id == 0 ? base.GetHashCode() : (typeof(Study).FullName + "#" + Id).GetHashCode();
		}

		/// <summary>The study's invitation e-mails, setting each e-mail's study as it is added or removed.</summary>
		private class InvitationEmailsDictionary : IDictionary<string, InvitationEmail> {
			private readonly Study study;

			public InvitationEmailsDictionary(Study study) {
				this.study = study;
			}

			private IDictionary<string, InvitationEmail> Map {
				get { return study.InvitationEmailsMap; }
			}

			private void Adopt(InvitationEmail email, Study parent) {
				if (email != null) ((IParentReferencingNode<InvitationEmail, Study>)email).Parent = parent;
			}

			public InvitationEmail this[string key] {
				get { return Map[key]; }
				set {
					InvitationEmail former;
					// When the key is absent, former stays null and Adopt ignores it.
					Map.TryGetValue(key, out former);
					Map[key] = value;
					// The replaced e-mail loses its study only if no other key still holds it.
					// Storing the same e-mail again keeps its study.
					if (!Map.Values.Contains(former)) Adopt(former, null);
					Adopt(value, study);
				}
			}

			public void Add(string key, InvitationEmail value) {
				// Map.Add throws on a duplicate key before Adopt runs, so a rejected e-mail's
				// study is unchanged.
				Map.Add(key, value);
				Adopt(value, study);
			}

			public bool Remove(string key) {
				InvitationEmail former;
				if (!Map.TryGetValue(key, out former)) return false;
				Map.Remove(key);
				// The removed e-mail keeps its study while another key still holds it.
				if (!Map.Values.Contains(former)) Adopt(former, null);
				return true;
			}

			public ICollection<string> Keys { get { return Map.Keys; } }
			public ICollection<InvitationEmail> Values { get { return Map.Values; } }
			public int Count { get { return Map.Count; } }
			public bool IsReadOnly { get { return false; } }
			public bool ContainsKey(string key) { return Map.ContainsKey(key); }
			public bool TryGetValue(string key, out InvitationEmail value) { return Map.TryGetValue(key, out value); }
			public void Add(KeyValuePair<string, InvitationEmail> item) { Add(item.Key, item.Value); }
			public bool Contains(KeyValuePair<string, InvitationEmail> item) { return Map.Contains(item); }
			/// <summary>
			/// The entry is removed only when both the key and the value match.
			/// </summary>
			public bool Remove(KeyValuePair<string, InvitationEmail> item) { return Contains(item) && Remove(item.Key); }
			public void CopyTo(KeyValuePair<string, InvitationEmail>[] array, int index) { Map.CopyTo(array, index); }
			public IEnumerator<KeyValuePair<string, InvitationEmail>> GetEnumerator() { return Map.GetEnumerator(); }
			IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

			public void Clear() {
				// Study links are cleared before the map is emptied, while the e-mails can still
				// be enumerated.
				foreach (InvitationEmail email in Map.Values) Adopt(email, null);
				Map.Clear();
			}
		}
	}
}
