/*
 * Turns a report into HTML one page at a time by running an embedded XSLT over the report's
 * template. The base class's argument list is filled in two stages. InitXsltArguments registers
 * the extension objects. InitXsltParams, called on every ToHtml, rebuilds the parameters from the
 * report's current participants, URLs and codebook, and the page number is added after it.
 * GetImage is a static web-direct entry that serves the image the checkImageURL parameter points
 * at.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;
using NAssess.Reporting;
using NerdBank.Tools;

namespace NAssess.Engines.Reporting {
	/// <summary>
	/// Renders the pages of a report as HTML, through an XSLT over the report template
	/// and the participants' data.
	/// </summary>
	public class StandardHtml : HtmlReportRenderingEngine {
		private const string XsltStartPoint = "/Engines/Reporting/xslt/main.xslt";
		private const string ImagesPath = "/Engines/Reporting/graphs/";

		private Report report;
		private Uri linkWithinReportUrl;
		/// <summary>
		/// Readonly and exposed only as an IDictionary, so callers fill it in place; each entry
		/// becomes one url element of the externalReportUrls parameter.
		/// </summary>
		private readonly Dictionary<Assessment, Uri> externalReportUrls = new Dictionary<Assessment, Uri>();

		public override Report Report {
			get { return report; }
			set { report = value; }
		}

		/// <summary>The URL that links to another page of this report.</summary>
		public Uri LinkWithinReportUrl {
			get { return linkWithinReportUrl; }
			set { linkWithinReportUrl = value; }
		}

		/// <summary>The URLs of the reports of other assessments that this report links to.</summary>
		public IDictionary<Assessment, Uri> ExternalReportUrls {
			get { return externalReportUrls; }
		}

		/// <summary>The number of pages of the report's template.</summary>
		public override int PagesCount {
			get {
				if (Report == null)
					throw new InvalidOperationException(Resources.SetReportFirst);
				// Each nassess:page element of the template is one page, so valid page numbers run
				// from 1 to this count.
				return Report.Assessment.Template.Select("/nassess:report/nassess:page").Count;
			}
		}

		protected override void InitXsltArguments() {
			base.InitXsltArguments();

			// Each object is bound to a namespace URI that the stylesheet's prefixes must match;
			// Plugins is passed as a single extension object.
			SetXsltExtensionObject("http://renvano.privodex.edu/exslt/strings", new NerdBank.Tools.Exslt.ExsltStrings());
			SetXsltExtensionObject(ReportingTools.NAssessReportingStandardExtensionsNamespace, new XsltStdExtensions());
			SetXsltExtensionObject(ReportingTools.NAssessReportingExtensionsNamespace, Plugins);
		}

		protected void InitXsltParams() {
			// Each graph URL is the base URL plus a query naming the class and method to invoke,
			// ending in an ampersand so that further query arguments can follow; without a
			// WebDirectUrl every image parameter is set to null.
			if (WebDirectUrl != null) {
				SetXsltParam("graphURL", string.Empty, WebDirectUrl + "?NAssess/NAssess.Engines.Reporting.Graphs.BarGraph/Render&");
				SetXsltParam("graphLegendURL", string.Empty, WebDirectUrl + "?NAssess/NAssess.Engines.Reporting.Graphs.Legend/Render&");
				SetXsltParam("bullsEyeGraphURL", string.Empty, WebDirectUrl + "?NAssess/NAssess.Engines.Reporting.Graphs.BullsEyeGraph/Render&");
				SetXsltParam("multibarURL", string.Empty, WebDirectUrl + "?NAssess/NAssess.Engines.Reporting.Graphs.MultiBar/Render&");
				SetXsltParam("checkImageURL", string.Empty, WebDirectUrl + "?NAssess/NAssess.Engines.Reporting.StandardHtml/GetImage&filename=BlueSquare.png");
			} else {
				foreach (string name in new string[] { "graphURL", "graphLegendURL", "bullsEyeGraphURL", "multibarURL", "checkImageURL" })
					SetXsltParam(name, string.Empty, null);
			}

			SetXsltParam("assessmentName", string.Empty, Report.Assessment.Name);
			SetXsltParam("linkWithinReportUrl", string.Empty, LinkWithinReportUrl != null ? LinkWithinReportUrl.OriginalString : null);
			// Builds a small document, a urls root with one url element per entry carrying the
			// assessment's name as an attribute and the link as text, and passes its url nodes as
			// a node set.
			XmlDocument urls = new XmlDocument();
			urls.AppendChild(urls.CreateElement("urls"));
			foreach (KeyValuePair<Assessment, Uri> pair in ExternalReportUrls) {
				XmlElement url = (XmlElement)urls.DocumentElement.AppendChild(urls.CreateElement("url"));
				url.SetAttribute("assessment", pair.Key.Name);
				url.InnerText = pair.Value.OriginalString;
			}
			SetXsltParam("externalReportUrls", string.Empty, urls.CreateNavigator().Select("/urls/url"));

			// Gives one imported root per participant, in participant order, chosen by that
			// participant's gender; the select below finds them only if each imported root is a
			// cutoffs element.
			XmlDocument cutoffs = new XmlDocument();
			cutoffs.AppendChild(cutoffs.CreateElement("all"));
			foreach (ReportParticipant participant in Report.Participants) {
				XmlDocument participantCutoffs = ReportingTools.GetScaleCutoffs(Report.Questionnaire, participant.Gender);
				cutoffs.DocumentElement.AppendChild(cutoffs.ImportNode(participantCutoffs.DocumentElement, true));
			}
			SetXsltParam("cutoffs", string.Empty, cutoffs.CreateNavigator().Select("/all/cutoffs"));
			SetXsltParam("participants", string.Empty, ReportingTools.GetUserDataXml(Report).CreateNavigator().Select("/participants/*"));
			SetXsltParam("codebook", string.Empty, Report.Questionnaire.Codebook.XPath.CreateNavigator().Select("*"));
		}

		/// <summary>Writes a page of the report as an XHTML div.</summary>
		/// <param name="page">The one-based page number.</param>
		/// <param name="writer">The writer to write the HTML to.</param>
		public override void ToHtml(int page, XmlWriter writer) {
			if (Report == null)
				throw new InvalidOperationException(Resources.SetReportFirst);
			if (writer == null)
				throw new ArgumentNullException("writer");
			if (page < 1 || page > PagesCount)
				throw new ArgumentOutOfRangeException("page", page, Resources.PageOutOfRange);

			// Parameters are rebuilt on every call, so participants or URLs changed since the last
			// render are picked up.
			InitXsltParams();
			SetXsltParam("page", string.Empty, page);

			OnRendering(null);
			try {
				// The XmlResolver is cleared, so the template's external DTDs or entities are not
				// fetched while it is read.
				XmlTextReader templateReader = new XmlTextReader(new StringReader(Report.Assessment.Template.XmlString));
				templateReader.XmlResolver = null;
				Project.GetEmbeddedXslt(XsltStartPoint).Transform(templateReader, XsltArguments, writer);
			} finally {
				OnRendered(null);
			}
		}

		/// <summary>Serves an image embedded in NAssess beside the graphs.</summary>
		/// <param name="contentType">Receives the image's MIME type.</param>
		/// <param name="filename">The image's file name, such as BlueSquare.png.</param>
		[WebDirect]
		public static Stream GetImage(out string contentType, string filename) {
			if (filename == null)
				throw new ArgumentNullException("filename");
			// Only a bare file name ending in .png, .gif or .jpg, in any letter case, is accepted,
			// and any slash or backslash is refused, so the name stays within ImagesPath; Logo.PNG
			// passes, while sub/Logo.png throws ArgumentException.
			string extension = Path.GetExtension(filename).ToLowerInvariant();
			if (filename.IndexOfAny(new char[] { '/', '\\' }) >= 0 || (extension != ".png" && extension != ".gif" && extension != ".jpg"))
				throw new ArgumentException(filename, "filename");
			contentType = Project.GetMimeType(filename);
			return EmbeddedResources.GetFileStreamFromAssembly(ImagesPath + filename, Project.DefaultNamespace);
		}
	}
}
