using System;
using System.Collections.Generic;
using System.Net.Mail;
using Iesi.Collections;
using MyNHibernateContrib.TwoWayCollections;
using System.Runtime.CompilerServices;
using NAssess.Evaluating;

namespace NAssess.FollowUp
{
	/// <summary>
	/// Tracks the state of a follow-up event for a participant.
	/// </summary>
	public class EventTracker :	IParentReferencingNode<EventTracker, EvaluationTracker>,
		IParentReferencingNode<EventTracker, IncentiveCollection>, IReferenceableParent<Incentive, EventTracker>
	{
		private int id;
		private EvaluationTracker evaluationTracker;
		private StudyEvent studyEvent;
		private int invitesSent;
		private DateTime? lastInviteSentDate;
		private DateTime? respondedDate;
		private IncentiveCollection lotteryPool;
		/// <summary>
		/// Incoming referenced incentives.
		/// </summary>
		private ISet incentivesSet;
		private TwoWaySet<Incentive, EventTracker> incentives;
		private Evaluation eventEvaluation;

		/// <summary>
		/// Leaves StudyEvent and EvaluationTracker null, and most members below need both.
		/// </summary>
		protected EventTracker() {}

		public EventTracker(StudyEvent studyEvent)
		{
			// EvaluationTracker stays null here; the explicit Parent property further down is the
			// only way the class lets outside code set it.
			StudyEvent = studyEvent;
		}

		#region Properties

		/// <summary>
		/// The primary key in the database that represents this object.
		/// </summary>
		public virtual int Id {
			get { return id; }
			private set { id = value; }
		}

		/// <summary>
		/// Gets the evaluation tracker containing this event tracker.
		/// </summary>
		public virtual EvaluationTracker EvaluationTracker {
			get { return evaluationTracker; }
			private set { evaluationTracker = value; }
		}

		/// <summary>
		/// The rules for this event tracker.
		/// </summary>
		public virtual StudyEvent StudyEvent {
			get { return studyEvent; }
			private set { studyEvent = value; }
		}

		/// <summary>
		/// The number of emails inviting the participant to take this event that have been sent.
		/// </summary>
		public virtual int InvitesSent {
			get { return invitesSent; }
			protected set { invitesSent = value; }
		}

		/// <summary>
		/// The date that an email inviting the participant to take this event was last sent.
		/// </summary>
		public virtual DateTime? LastInviteSentDate {
			get { return lastInviteSentDate; }
			protected set { lastInviteSentDate = value; }
		}

		/// <summary>
		/// Gets the date that this event tracker will become active (on time).
		/// </summary>
		public DateTime ScheduledDate {
			get {
				DateTime? refDate;
				// The first tracked event, and any event scheduled from the original evaluation,
				// counts from the evaluation's end date. Other events walk back through earlier
				// trackers, so every tracker before this one must be reachable through the list.
				if (StudyEvent.ScheduleFrom == ScheduleFrom.OriginalEvaluation || PreviousEvent == null)
					refDate = EvaluationTracker.Evaluation.EndDate;
				else {
					switch (StudyEvent.ScheduleFrom) {
						case ScheduleFrom.LastScheduledEvent:
							// For example, a previous event scheduled at day 30 with a WaitTime of
							// 14 days schedules this one at day 44.
							refDate = PreviousEvent.ScheduledDate;
							break;
						case ScheduleFrom.LastCompletedEvent:
							// This is null until the previous event's evaluation ends, so this
							// event has no schedule before then.
							refDate = PreviousEvent.CompletedDate;
							break;
						default:
							throw new ApplicationException();
					}
				}
				// This throws instead of returning null, so State and InviteShouldBeSent also
				// throw for an unstarted tracker whose reference date is unknown.
				if (refDate == null) throw new ApplicationException("Reference date has not been set yet.");
				return (DateTime) refDate + StudyEvent.WaitTime;
			}
		}

		/// <summary>
		/// Gets the index of the current event in the list of tracked events.
		/// </summary>
		/// <remarks>
		/// Normally, this would correspond to the <see cref="StudyEvent.IterationNumber"/> of the tracked
		/// event.</remarks>
		/// <exception cref="InvalidOperationException">This event tracker is not currently a child of an
		/// <see cref="EvaluationTracker"/>.</exception>
		public int EventIndex {
			get {
				if (EvaluationTracker == null) throw new InvalidOperationException("Unable to determine EventIndex because EvaluationTracker has not been set.");
				// The lookup depends on Equals below, where two unsaved trackers match only by
				// reference.
				int index = EvaluationTracker.TrackedEvents.IndexOf(this);
				if (index < 0) throw new ApplicationException("Unable to find self in tracked events list.");
				return index;
			}
		}

		/// <summary>
		/// Gets the event tracker of the previous follow-up event for the same participant.
		/// </summary>
		/// <remarks>
		/// <see langword="null"/> if this is the first event for the participant.
		/// </remarks>
		protected EventTracker PreviousEvent {
			get {
				// Throws when the tracker is detached, so ScheduledDate requires an
				// EvaluationTracker even for the first event.
				int ei = EventIndex;
				if (ei == 0) return null;
				return EvaluationTracker.TrackedEvents[ei - 1];
			}
		}

		/// <summary>
		/// When the participant responded that s/he would take the evaluation.
		/// </summary>
		public virtual DateTime? RespondedDate {
			get { return respondedDate; }
			protected set { respondedDate = value; }
		}

		/// <summary>
		/// Gets whether the evaluation was completed and when.
		/// </summary>
		public DateTime? CompletedDate {
			get {
				if (EventEvaluation == null) return null;
				return EventEvaluation.EndDate;
			}
		}

		public bool QualifiesForParticipationIncentive {
			get {
				// Both thresholds are inclusive. A minimum of 0.5 and 20 responses is met by
				// exactly 0.5 and 20. Completion is not required, so an evaluation in progress can
				// qualify.
				bool qualifies = StudyEvent != null
					&& EventEvaluation != null
					&& StudyEvent.ParticipatingIncentives != null
					&& EventEvaluation.AmountCompleted >= StudyEvent.ParticipationIncentiveMinimumProportion
					&& EventEvaluation.Responses.Count >= StudyEvent.ParticipationIncentiveMinimumResponses;
				return qualifies;
			}
		}

		public bool ParticipationIncentiveSent {
			get {
				if (StudyEvent == null || StudyEvent.ParticipatingIncentives == null) return false;
				// Only incentives from this event's pool count. The lottery branch adds no
				// incentive, so this stays false after it.
				foreach (Incentive incentive in Incentives) {
					if (StudyEvent.ParticipatingIncentives.Contains(incentive)) return true;
				}
				return false;
			}
		}

		/// <summary>
		/// The collection of incentives from which a lottery-style pull of incentive is followed.
		/// </summary>
		public virtual IncentiveCollection LotteryPool {
			get { return lotteryPool; }
			set { lotteryPool = value; }
		}

		/// <summary>
		/// Incoming referenced objects.
		/// </summary>
		private ISet IncentivesSet {
			get {
				if (incentivesSet == null)
					incentivesSet = new HashedSet();
				return incentivesSet;
			}
			set {
				incentivesSet = value;
				// Drops the wrapper so Incentives rebuilds around the new set instead of writing
				// to the old one.
				incentives = null;
			}
		}

		public virtual TwoWaySet<Incentive, EventTracker> Incentives {
			get {
				if (incentives == null)
					incentives = new TwoWaySet<Incentive, EventTracker>(this, IncentivesSet);
				return incentives;
			}
		}

		/// <summary>
		/// Gets the status of this event tracker.
		/// </summary>
		public EventTrackerState State {
			get {
				// The order matters. ScheduledDate is read only when no evaluation exists, so
				// started trackers never need a reference date. Expired is never returned.
				if (CompletedDate != null)
					return EventTrackerState.Completed;
				else if (EventEvaluation != null)
					return EventTrackerState.InProgress;
				else if (DateTime.Now < ScheduledDate)
					return EventTrackerState.Dormant;
				else
					return EventTrackerState.Active;
			}
		}

		public Study Study {
			get {
				if (EvaluationTracker == null) return null;
				return EvaluationTracker.Study;
			}
		}

		#endregion

		#region Methods

		public void SendInvite(MailAddress recipient, Uri link) {
			if (recipient == null)
				throw new ArgumentNullException("recipient");
			if (link == null)
				throw new ArgumentNullException("link");

			// Needs a tracker attached to a study. The key must exist in InvitationEmails, or the
			// indexer throws.
			string invitationKey = Study.GetInvitationKey(this);

			Study.InvitationEmails[invitationKey].Send(recipient, link);
			// The counters change only after Send returns, so a failed send does not count toward
			// MaxInvites.
			InvitesSent++;
			LastInviteSentDate = DateTime.Now;
		}

		
		/// <summary>
		/// Sends an incentive to the participant at the appropriate time.
		/// </summary>
		/// <param name="mgr">The NAssess Manager to use to look up Evaluation Trackers.</param>
		/// <remarks>
		/// You must commit the session or save the Study to get the database to reflect the changes.
		/// </remarks>
		/// <returns>The incentive that was sent out, or <see langword="null"/> if digital incentive styles were not selected.</returns>
		public Incentive SendParticipationIncentiveIfAppropriate(INAssessManager mgr)
		{
			if (mgr == null)
				throw new ArgumentNullException("mgr");

			if (!QualifiesForParticipationIncentive) return null;
			// This check keeps a second call from handing out another incentive from the same
			// pool.
			if (ParticipationIncentiveSent) return null;

			// send out the incentive
			if (StudyEvent.ParticipatingIncentives.Style == IncentiveStyles.Guaranteed) {
				// A guaranteed pool mails one incentive now and throws if none is left.
				return SendDigitalIncentive(StudyEvent.ParticipatingIncentives, mgr);
			} else if (StudyEvent.ParticipatingIncentives.Style == IncentiveStyles.Lottery) {
				// A lottery pool is only recorded here. Nothing is drawn or sent, and the method
				// returns null.
				LotteryPool = StudyEvent.ParticipatingIncentives;
				return null;
			} else {
				throw new NotSupportedException("The StudyEvent.ParticipatingIncentives.IncentiveStyle selected (" + StudyEvent.ParticipatingIncentives.Style.ToString() + ") is not supported.");
			}
		}

		public DigitalIncentive SendDigitalIncentive(IncentiveCollection incentivePool, INAssessManager mgr)
		{
			if (incentivePool == null) throw new ArgumentNullException("incentivePool");
			if (mgr == null) throw new ArgumentNullException("mgr");

			// A non-digital incentive becomes null and fails the same way as an empty pool.
			DigitalIncentive inc = incentivePool.FindUnassignedIncentive(mgr) as DigitalIncentive;
			if (inc == null) throw new InvalidOperationException("No digital incentives found/left.");

			// The incentive is assigned before the e-mail goes out. If Send throws, it stays in
			// Incentives.
			Incentives.Add(inc);
			incentivePool.Email.Send(mgr.GetMailAddressFor(this), inc);

			return inc;
		}

		public StockIncentive AssignStockIncentive(string recipientAddress, IncentiveCollection incentivePool, INAssessManager mgr)
		{
			// An empty address is rejected as well. A null mgr is rejected inside
			// FindUnassignedIncentive.
			if (recipientAddress == null || recipientAddress.Length == 0) throw new ArgumentNullException("recipientAddress");
			if (incentivePool == null) throw new ArgumentNullException("incentivePool");

			StockIncentive inc = incentivePool.FindUnassignedIncentive(mgr) as StockIncentive;
			if (inc == null) throw new InvalidOperationException("No stock incentives found/left.");
			Incentives.Add(inc);
			// Nothing is sent here; only the shipping address is recorded.
			inc.ShippingAddress = recipientAddress;
			return inc;
		}

		/// <summary>
		/// Creates a new Evaluation around the current Event and begins it.
		/// </summary>
		public virtual Evaluation Start()
		{
			// Active means there is no evaluation and the scheduled date has passed.
			if (State != EventTrackerState.Active) throw new InvalidOperationException("This evaluation tracker is not in the Active state.  Is this follow-up study being activated too early?");
			if (EventEvaluation != null) throw new InvalidOperationException("An event evaluation has already been started.");

			if (StudyEvent.OnlyWhileIncentivesLast) {
				// Count is the number of unassigned incentives, so the event closes once every
				// incentive is held.
				if (StudyEvent.ParticipatingIncentives == null || StudyEvent.ParticipatingIncentives.Count == 0) throw new InvalidOperationException("Study event is out of incentives, and is closed.");
			}

			// The first response date is kept. Setting it also stops further invitations.
			if (RespondedDate == null)
				RespondedDate = DateTime.Now;

			// The setter links the evaluation and subscribes to its Completed event.
			EventEvaluation = StudyEvent.Questionnaire.StartEvaluation();
			return EventEvaluation;
		}

		/// <summary>
		/// The evaluation that is associated with this follow-up event.
		/// </summary>
		public virtual Evaluation EventEvaluation {
			get { return eventEvaluation; }
			protected set {
				// stop previous evaluation from affecting this event tracker
				if (eventEvaluation != null && eventEvaluation.FollowUpEvent == this) {
					eventEvaluation.Completed -= EventEvaluation_Completed;
					eventEvaluation.FollowUpEvent = null;
				}

				// allow new evaluation to affect this event tracker
				if (value != null) {
					// An evaluation has a single FollowUpEvent, so this replaces any earlier
					// tracker's link.
					value.FollowUpEvent = this;
					value.Completed += EventEvaluation_Completed;
				}

				eventEvaluation = value;
			}
		}

		/// <summary>
		/// This method is called when the attached <see cref="EventEvaluation"/> changes its state to completed.
		/// </summary>
		/// <param name="sender">The evaluation that was completed.</param>
		private void EventEvaluation_Completed(object sender, EventArgs e)
		{
			// An evaluation replaced after it subscribed still raises the event; it only
			// unsubscribes.
			if (sender != EventEvaluation) {
				// we're no longer following this eval, but we needed to unsubscribe
				((Evaluation)sender).Completed -= EventEvaluation_Completed;
				return;
			}

			// Add the next event when required
			if (Study.StillQualifies(EvaluationTracker)) {
				// With TotalEventIterations of 3, completing index 1 while two trackers exist adds
				// a third, and index 2 adds none. The second test prevents a duplicate when the
				// next tracker already exists.
				if (EventIndex < Study.TotalEventIterations - 1	// not the last event in the list
					&& EventIndex == EvaluationTracker.TrackedEvents.Count - 1) // there isn't an event ahead
					EvaluationTracker.AddNextEvent();
			} else {
				// this participant has been disqualified for the rest of the study
				// so the evaluation tracker should be closed now.
				EvaluationTracker.IsClosed = true;
			}

			// Raised whether the participant continues or the tracker was closed.
			Study.OnEventCompleted(this);
		}

		/// <summary>
		/// Gets whether an invitation should be sent based on the responses and number of invitations sent so far.
		/// </summary>
		public bool InviteShouldBeSent {
			get {
				// With MaxInvites 3 and TimeBetweenInvites of 7 days, a third invite goes out when
				// two were sent and the last is more than 7 days old. MaxInvites 0 never invites.
				return State == EventTrackerState.Active
					&& RespondedDate == null												// this participant hasn't responded
					&& InvitesSent < StudyEvent.MaxInvites									// too many invites haven't been sent yet
					&& (LastInviteSentDate == null || LastInviteSentDate < DateTime.Now - StudyEvent.TimeBetweenInvites);	// we're due for an invite
			}
		}

		#endregion

		#region Overrides of Object

		/// <summary>
		/// Determines whether two event trackers are the same.
		/// </summary>
		public override bool Equals(object obj)
		{
			EventTracker other = obj as EventTracker;
			if (other == null) return false;
			// Unsaved trackers are equal only to themselves. Saved trackers are equal when their
			// Ids match.
			if (Id == 0 && other.Id == 0)
				return object.ReferenceEquals(this, other);
			else
				return Id == other.Id;
		}

		public override int GetHashCode()
		{
			if (Id == 0)
				return base.GetHashCode();
			else {
				// The hash changes once Id is assigned, so a tracker hashed before saving is not
				// found afterwards.
				string className = System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName;
				return (className + "#" + Id.ToString()).GetHashCode();
			}
		}

		#endregion

		#region IParentReferencingNode<EventTracker,EvaluationTracker> Members

		EvaluationTracker IParentReferencingNode<EventTracker, EvaluationTracker>.Parent {
			get { return evaluationTracker; }
			set { evaluationTracker = value; }
		}

		#endregion

		#region IReferenceableParent<Incentive,EventTracker> Members

		ITwoWayCollection<Incentive, EventTracker> IReferenceableParent<Incentive, EventTracker>.ContainingCollection {
			get { return Incentives; }
		}

		#endregion

		#region IParentReferencingNode<EventTracker,IncentiveCollection> Members

		/// <summary>
		/// The lottery pool stands as this tracker's parent in the IncentiveCollection
		/// relationship.
		/// </summary>
		IncentiveCollection IParentReferencingNode<EventTracker, IncentiveCollection>.Parent {
			get { return LotteryPool; }
			set { LotteryPool = value; }
		}

		#endregion

	}
}
