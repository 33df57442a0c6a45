using System;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;
using NAssess.Evaluating;
using NerdBank.Tools;

namespace NAssess.Engines.Evaluation {
	/// <summary>
	/// Renders one page of an evaluation's questionnaire as an HTML form,
	/// through an XSLT over the codebook and the current responses.
	/// </summary>
	public class StandardHtml : NAssess.Evaluating.HtmlRenderingEngine {
		private const string XsltStartPoint = "/Engines/Evaluation/xslt/main.xslt";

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

		/// <summary>The IDs of the codebook's section groups, one a page, as its display group lists them.</summary>
		protected string[] PageSections {
			// Each token of the display group's varGrp attribute is one page's section ID, so page
			// n uses token n-1. Evaluation and its Codebook must be set before pages can be
			// counted or rendered.
			get {
				if (Evaluation == null || Evaluation.Codebook == null)
					throw new InvalidOperationException(Resources.EvaluationPropertyMustBeSet);
				return StringUtilities.Tokenize(Evaluation.Codebook.SelectSingleNode("/ddi:codeBook/ddi:dataDscr/ddi:varGrp[@type='display']/@varGrp").Value);
			}
		}

		public override int PagesCount {
			// Recomputed from the codebook on every read.
			get { return PageSections.Length; }
		}

		/// <summary>
		/// Pages are numbered from 1. The parameters set below replace any left on the shared
		/// XsltArguments by an earlier call, so each call renders with its own page's values.
		/// </summary>
		public override void ToHtml(int page, XmlWriter writer) {
			if (writer == null)
				throw new ArgumentNullException("writer");
			string[] sections = PageSections;
			if (page < 1 || page > sections.Length)
				throw new ArgumentOutOfRangeException("page", page, Resources.PageOutOfRange);

			Ddi codebook = Evaluation.Codebook;
			// The responses get a document of their own so the stylesheet can query them through
			// the responses parameter.
			XmlDocument responses = new XmlDocument();
			responses.AppendChild(Evaluation.Responses.ToXml(responses));
			SetXsltParam("section", string.Empty, sections[page - 1]);
			SetXsltParam("varNames", string.Empty, string.Join(" ", codebook.GetVarListForPage(page, true)));
			SetXsltParam("responses", string.Empty, responses.CreateNavigator());
			SetXsltParam("groupOptionsOnLeft", string.Empty, GroupSelectOneOptionsOnLeft);
			SetXsltParam("groupOptionFrequency", string.Empty, GroupSelectOneOptionFrequency);
			SetXsltParam("includeClientValidation", string.Empty, IncludeClientValidation);

			// Rendering is raised before the try, so if a handler throws, Rendered is not raised.
			// Once the transform starts, Rendered always follows, even when it fails.
			OnRendering(null);
			try {
				Project.GetEmbeddedXslt(XsltStartPoint).Transform(codebook.XPath, XsltArguments, writer);
			} finally {
				OnRendered(null);
			}
		}

		/// <summary>The headings of the pages (the codebook's section labels), one a page.</summary>
		public string[] GetPageHeadings() {
			string[] sections = PageSections;
			string[] headings = new string[sections.Length];
			for (int i = 0; i < sections.Length; i++) {
				// The section ID is quoted for XPath so an ID containing quotes still forms a
				// valid predicate. A section without a label gets an empty heading, which keeps
				// headings aligned with pages (index i is page i+1).
				XPathNavigator label = Evaluation.Codebook.SelectSingleNode("/ddi:codeBook/ddi:dataDscr/ddi:varGrp[@ID=" + StringUtilities.QuoteXPathString(sections[i]) + "]/ddi:labl");
				headings[i] = label != null ? label.Value : string.Empty;
			}
			return headings;
		}
	}
}
