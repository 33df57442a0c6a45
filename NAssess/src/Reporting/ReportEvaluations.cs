/*
 * Holds the ordered list of Evaluation objects attached to one ReportParticipant and reports
 * changes to them. Attach refuses duplicates and checks the questionnaire and per-participant
 * limits taken from the participant's report and assessment. Each added evaluation's response
 * Changed event is relayed as this object's internal Changed event, which also fires on every
 * successful attach. Enumerator walks the list by index.
 */
namespace NAssess.Reporting {
	using System;
	using System.Collections.Generic;
	using NAssess.Evaluating;

	public class ReportEvaluations {
		private ReportParticipant reportParticipant;

		internal event EventHandler Changed;

		protected IList<Evaluation> Evaluations = new List<Evaluation>();

		public ReportEvaluations(ReportParticipant parent) {
			reportParticipant = parent;
		}

		/// <summary>
		/// Gets or sets the <see cref="ReportParticipant"/> instance
		/// that this object is wrapping.
		/// </summary>
		public ReportParticipant ReportParticipant {
			get { return reportParticipant; }
			protected set { reportParticipant = value; }
		}

		public Evaluation this[int index] {
			get {
				return Evaluations[index];
			}
		}

		public int Count {
			get { return Evaluations.Count; }
		}

		public void Attach(Evaluation evaluation) {
			if (evaluation == null) throw new ArgumentNullException("evaluation");

			// Be idempotent.
			if (Evaluations.Contains(evaluation))
				return;

			// The questionnaire check runs only when the assessment disallows guest
			// questionnaires, and it compares by Id.
			if (!this.ReportParticipant.ReportParticipants.Report.Assessment.AllowGuestQuestionnaires &&
				evaluation.Questionnaire.Id != this.ReportParticipant.ReportParticipants.Report.Questionnaire.Id) {
				throw new ArgumentOutOfRangeException("evaluation", evaluation.Questionnaire.Name, "The evaluation must be of the same type of questionnaire as this assessment.");
			}

			// Example: with MaxEvalsPerParticipant 2 and two already attached, 2 + 1 = 3 > 2, so a
			// third evaluation throws.
			if (Evaluations.Count + 1 > this.ReportParticipant.ReportParticipants.Report.Assessment.MaxEvalsPerParticipant) {
				throw new TooManyEvaluationsPerParticipantException();
			}

			Evaluations.Add(evaluation);

			// This subscription makes any later response edit on the evaluation raise this
			// object's Changed event.
			evaluation.Responses.Changed += new EvaluationResponses.ResponsesChangedEventHandler(Responses_Changed);

			this.OnChanged();
		}

		private void Responses_Changed(Evaluation evaluation, string[] variableNames) {
			OnChanged();
		}

		protected virtual void OnChanged() {
			EventHandler changedEvent = this.Changed;
			if (changedEvent != null) changedEvent(this, null);
		}

		public Enumerator GetEnumerator() {
			return new Enumerator(this);
		}

		public class Enumerator {
			private ReportEvaluations parent;
			/// <summary>
			/// Starting at -1 makes the first MoveNext land on index 0; an empty list returns false
			/// immediately.
			/// </summary>
			private int position = -1;

			protected internal Enumerator(ReportEvaluations parent) {
				this.parent = parent;
			}

			public bool MoveNext() {
				return ++position < parent.Evaluations.Count;
			}

			public Evaluation Current {
				get {
					System.Diagnostics.Trace.Assert(position < parent.Evaluations.Count, "This enumerator is being called incorrectly at the end of the list.");

					return parent.Evaluations[position];
				}
			}
		}
	}
}
