using System.Web.UI;

namespace NAssess.Evaluating {
	/// <summary>
	/// Describes a class that takes an NAssess document object and
	/// converts it to the more web friendly html equivalent.
	/// </summary>
	public abstract class HtmlRenderingEngine : Engines.HtmlRenderingEngine {
		/// <summary>
		/// The evaluation to be rendered to HTML.
		/// </summary>
		public abstract Evaluation Evaluation { get; set; }

		/// <summary>
		/// Gets the questionnaire associated with the evaluation.
		/// </summary>
		public Questionnaire Questionnaire {
			// Read through on every access; throws NullReferenceException if Evaluation is null.
			get { return this.Evaluation.Questionnaire; }
 		}
	}
}
