using System;
using System.Xml;
using NAssess.Evaluating;

namespace NAssess.Engines.Evaluation {
	/// <summary>
	/// Renders one page of an evaluation's questionnaire as an HTML form,
	/// through an XSLT over the codebook and the current responses.
	/// </summary>
	public class StandardHtml : NAssess.Evaluating.HtmlRenderingEngine {
		private NAssess.Evaluating.Evaluation evaluation;
		private bool groupSelectOneOptionsOnLeft = true;
		private int groupSelectOneOptionFrequency = 4;
		private bool includeClientValidation = true;

		public override NAssess.Evaluating.Evaluation Evaluation {
			get { return evaluation; }
			set { evaluation = value; }
		}

		/// <summary>Whether the options of a select-one question stand left of the repeated group headings.</summary>
		public bool GroupSelectOneOptionsOnLeft {
			get { return groupSelectOneOptionsOnLeft; }
			set { groupSelectOneOptionsOnLeft = value; }
		}

		/// <summary>After how many select-one questions the options' headings are repeated.</summary>
		public int GroupSelectOneOptionFrequency {
			get { return groupSelectOneOptionFrequency; }
			set { groupSelectOneOptionFrequency = value; }
		}

		/// <summary>Whether the page checks the answers in the browser before it is posted.</summary>
		public bool IncludeClientValidation {
			get { return includeClientValidation; }
			set { includeClientValidation = value; }
		}

		public override int PagesCount {
			get { throw new NotImplementedException(); }
		}

		public override void ToHtml(int page, XmlWriter writer) {
			throw new NotImplementedException();
		}

		/// <summary>The headings of the pages (the codebook's section labels), one a page.</summary>
		public string[] GetPageHeadings() {
			throw new NotImplementedException();
		}
	}
}
