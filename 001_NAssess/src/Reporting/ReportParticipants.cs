namespace NAssess.Reporting {
	using System;
	using System.Collections.Generic;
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
			ReportParticipant participant = new ReportParticipant(this, name, gender);
			participant.Changed += delegate { OnChanged(); };
			participants.Add(participant);
			OnChanged();
			return participant;
		}

		/// <summary>Gives the participants and their evaluations in a form that ViewState can hold.</summary>
		public object Serialize() {
			throw new NotImplementedException();
		}

		/// <summary>Restores the participants that <see cref="Serialize"/> gave.</summary>
		public void Deserialize(object state) {
			throw new NotImplementedException();
		}

		protected virtual void OnChanged() {
			EventHandler changed = Changed;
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
