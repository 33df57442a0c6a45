using System;
using NAssess.Evaluating;

namespace NAssess.FollowUp {
	/// <summary>
	/// One event of a follow-up <see cref="Study"/>: a questionnaire that participants
	/// are invited to some time after their evaluation, possibly repeated.
	/// </summary>
	public class StudyEvent {
		private int id;
		/// <summary>
		/// Zero means the event happens once. A value of 2 gives three iterations.
		/// </summary>
		private int repeats;
		private TimeSpan waitTime;
		/// <summary>
		/// Chooses the date that WaitTime is added to.
		/// </summary>
		private ScheduleFrom scheduleFrom;
		private Questionnaire questionnaire;
		/// <summary>
		/// Zero means no invitation is ever sent.
		/// </summary>
		private int maxInvites;
		/// <summary>
		/// More than this time must pass since the last invite, because the comparison is strict.
		/// </summary>
		private TimeSpan timeBetweenInvites;
		/// <summary>
		/// When true, Start refuses if there is no pool or the pool has no unassigned incentive.
		/// </summary>
		private bool onlyWhileIncentivesLast;
		private IncentiveCollection participatingIncentives;
		/// <summary>
		/// Compared inclusively with the evaluation's AmountCompleted.
		/// </summary>
		private float participationIncentiveMinimumProportion;
		/// <summary>
		/// Compared inclusively with the evaluation's number of responses.
		/// </summary>
		private int participationIncentiveMinimumResponses;

		public virtual int Id {
			get { return id; }
			protected set { id = value; }
		}

		/// <summary>How many more times the event happens after its first time.</summary>
		public virtual int Repeats {
			get { return repeats; }
			set { repeats = value; }
		}

		/// <summary>The time from the date given by <see cref="ScheduleFrom"/> to when the event begins.</summary>
		public virtual TimeSpan WaitTime {
			get { return waitTime; }
			set { waitTime = value; }
		}

		public virtual ScheduleFrom ScheduleFrom {
			get { return scheduleFrom; }
			set { scheduleFrom = value; }
		}

		public virtual Questionnaire Questionnaire {
			get { return questionnaire; }
			set { questionnaire = value; }
		}

		public virtual int MaxInvites {
			get { return maxInvites; }
			set { maxInvites = value; }
		}

		public virtual TimeSpan TimeBetweenInvites {
			get { return timeBetweenInvites; }
			set { timeBetweenInvites = value; }
		}

		public virtual bool OnlyWhileIncentivesLast {
			get { return onlyWhileIncentivesLast; }
			set { onlyWhileIncentivesLast = value; }
		}

		/// <summary>The pool that participants who complete this event get an incentive from.</summary>
		public virtual IncentiveCollection ParticipatingIncentives {
			get { return participatingIncentives; }
			set { participatingIncentives = value; }
		}

		/// <summary>The share of the questionnaire (0 to 1) a participant must answer to earn the incentive.</summary>
		public virtual float ParticipationIncentiveMinimumProportion {
			get { return participationIncentiveMinimumProportion; }
			set { participationIncentiveMinimumProportion = value; }
		}

		public virtual int ParticipationIncentiveMinimumResponses {
			get { return participationIncentiveMinimumResponses; }
			set { participationIncentiveMinimumResponses = value; }
		}
	}
}
