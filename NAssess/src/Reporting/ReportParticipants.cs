namespace NAssess.Reporting {
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Xml;
	using NAssess.Evaluating;
	using GenderType = MetaData.Demographics.GenderType;

	/// <summary>
	/// The participants whose evaluations a <see cref="Report"/> is about.
	/// </summary>
	public class ReportParticipants : IEnumerable<ReportParticipant> {
		private readonly Report report;
		private readonly List<ReportParticipant> participants = new List<ReportParticipant>();

		public ReportParticipants(Report report) {
			if (report == null) throw new ArgumentNullException("report");
			this.report = report;
		}

		public Report Report {
			get { return report; }
		}

		public int Count {
			get { return participants.Count; }
		}

		public ReportParticipant this[int index] {
			get { return participants[index]; }
		}

		/// <summary>Raised when a participant is added, or a participant's evaluations or their responses change.</summary>
		public event EventHandler Changed;

		/// <summary>Adds a participant, whose evaluations are then attached through <see cref="ReportParticipant.Evaluations"/>.</summary>
		public ReportParticipant Add(string name, GenderType gender) {
			if (name == null) throw new ArgumentNullException("name");
			// Checked before anything is built, so a full report gains no participant and raises
			// no Changed; with MaxParticipants 3 and 3 present, Add throws.
			if (participants.Count + 1 > report.Assessment.MaxParticipants)
				throw new InvalidOperationException("The assessment allows at most " + report.Assessment.MaxParticipants + " participants.");
			ReportParticipant participant = new ReportParticipant(this, name, gender);
			// Forwards each participant's Changed, so changes to its evaluations surface on this
			// collection.
			participant.Changed += delegate { OnChanged(); };
			participants.Add(participant);
			OnChanged();
			return participant;
		}

		/// <summary>Gives the participants and their evaluations in a form that ViewState can hold.</summary>
		/// <returns>An array holding, for each participant, an array of its name, its gender and
		/// its evaluations, each an array of its Id, culture name and responses XML.</returns>
		public object Serialize() {
			// Per evaluation only the Id, culture name and responses XML are kept; everything else
			// is rebuilt from the questionnaire on Deserialize.
			List<object> state = new List<object>(participants.Count);
			foreach (ReportParticipant participant in participants) {
				List<object> evaluations = new List<object>(participant.Evaluations.Count);
				foreach (Evaluation evaluation in participant.Evaluations) {
					evaluations.Add(new object[] {
						evaluation.Id,
						evaluation.Culture != null ? evaluation.Culture.Name : null,
						evaluation.Responses.ToXml(null).OuterXml });
				}
				// Gender is stored as int because Deserialize reads it back through
				// (GenderType)(int).
				state.Add(new object[] { participant.Name, (int)participant.Gender, evaluations.ToArray() });
			}
			return state.ToArray();
		}

		/// <summary>
		/// Restores the participants that <see cref="Serialize"/> gave, in place of any present,
		/// their evaluations rebuilt on the report's questionnaire.
		/// </summary>
		/// <param name="state">What <see cref="Serialize"/> gave; <c>null</c> for no participants.</param>
		public void Deserialize(object state) {
			// Clearing is not announced by itself; each Add below raises Changed, then one more is
			// raised at the end.
			participants.Clear();
			if (state != null) {
				foreach (object[] participantState in (object[])state) {
					// Going through Add reapplies the MaxParticipants limit and wires the Changed
					// forwarding.
					ReportParticipant participant = Add((string)participantState[0], (GenderType)(int)participantState[1]);
					foreach (object[] evaluationState in (object[])participantState[2]) {
						// Each evaluation starts fresh on the report's questionnaire, then takes
						// the saved Id, culture and responses.
						Evaluation evaluation = report.Questionnaire.StartEvaluation();
						// Id has a private setter, as NHibernate sets it.
						typeof(Evaluation).GetProperty("Id").SetValue(evaluation, evaluationState[0], null);
						// A null culture name leaves the culture that StartEvaluation gave.
						if (evaluationState[1] != null)
							evaluation.Culture = CultureInfo.GetCultureInfo((string)evaluationState[1]);
						XmlDocument responses = new XmlDocument();
						responses.LoadXml((string)evaluationState[2]);
						evaluation.Responses.FromXml(responses.DocumentElement);
						participant.Evaluations.Attach(evaluation);
					}
				}
			}
			OnChanged();
		}

		protected virtual void OnChanged() {
			EventHandler changed = Changed;
			// Copied to a local so a handler removed between the check and the call cannot leave a
			// null delegate to invoke.
			if (changed != null) changed(this, EventArgs.Empty);
		}

		public IEnumerator<ReportParticipant> GetEnumerator() {
			return participants.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}
	}
}
