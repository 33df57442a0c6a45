using System;
using System.Xml.Serialization;
using NAssess.Engines.Reporting.Graphs;
using GenderType = MetaData.Demographics.GenderType;

namespace NAssess.Reporting {
	/// <summary>
	/// Describes a participant in the report in English.
	/// </summary>
	public class ReportParticipant {
		private ReportParticipants reportParticipants;

		/// <summary>
		/// The display name for the participant.
		/// </summary>
		private string name;

		private GenderType gender;

		/// <summary>
		/// Gets or sets the report evaluations sharing a common participant.
		/// </summary>
		public ReportEvaluations Evaluations {
			get { return evaluations; }
			private set { evaluations = value; }
		}

		/// <summary>
		/// The report evaluations sharing a common participant.
		/// </summary>
		private ReportEvaluations evaluations;

		/// <summary>
		/// Evaluations is created here and its Changed forwarded, so a change to any evaluation
		/// raises this participant's Changed.
		/// </summary>
		protected internal ReportParticipant(ReportParticipants parent, string name, GenderType gender) {
			this.ReportParticipants = parent;
			this.name = name;
			this.gender = gender;
			this.Evaluations = new ReportEvaluations(this);
			this.Evaluations.Changed += new EventHandler(Evaluations_Changed);
		}

		/// <summary>
		/// Gets or sets the parent <see cref="ReportParticipants"/> object that contains this instance
		/// in its list of <see cref="ReportParticipants"/>.
		/// </summary>
		public ReportParticipants ReportParticipants {
			get { return this.reportParticipants; }
			private set { this.reportParticipants = value; }
		}

		/// <summary>
		/// Gets the name of this person.
		/// </summary>
		public string Name {
			get { return this.name; }
		}

		/// <summary>
		/// Gets or sets the gender that should be assumed of this participant.
		/// </summary>
		public GenderType Gender {
			get { return this.gender; }
			set { this.gender = value; }
		}

		internal event EventHandler Changed;

		/// <summary>
		/// Indicates of two participants represent the same user,
		/// matching merely on name.
		/// </summary>
		/// <param name="obj">The object to compare to.</param>
		/// <returns>True if <paramref name="obj"/> is a participant or string
		/// with the same name as this participant.</returns>
		public override bool Equals(object obj) {
			if (obj == null) return false;
			string objString = obj as string;
			if (objString != null) {
				return this.Name == objString;
			}
			// Any object that is neither a string nor a ReportParticipant makes this cast throw
			// InvalidCastException.
			return this.Name == ((ReportParticipant)obj).Name;
		}

		/// <summary>
		/// Qeries an object for its hash code.
		/// </summary>
		/// <returns>The hashcode of the object.</returns>
		/// <remarks>
		/// Equal objects yield equal hash codes.
		/// </remarks>
		public override int GetHashCode() {
			// Hashes Name alone, like Equals, so a participant and its name string hash alike; a
			// null Name throws here.
			return this.Name.GetHashCode();
		}

		public override string ToString() {
			return this.Name;
		}

		private void Evaluations_Changed(object sender, EventArgs e) {
			this.OnChanged();
		}

		protected virtual void OnChanged() {
			if (Changed != null) {
				// Handlers receive null rather than EventArgs.Empty as the event arguments.
				Changed(this, null);
			}
		}
	}
}
