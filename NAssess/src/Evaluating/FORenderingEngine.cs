using NerdBank.Tools;
using NAssess.Evaluating;
using NAssess.Engines.Reporting.Graphs;
using NAssess.Reporting;
using MetaData;

namespace NAssess.Evaluating {
	/// <summary>
	/// Shares its short name with the base, so the base is namespace-qualified.
	/// </summary>
	public abstract class FORenderingEngine : Engines.FORenderingEngine {
		/// <summary>
		/// The questionnaire to be rendered.
		/// </summary>
		public abstract Questionnaire Questionnaire { get; set; }
	}
}
