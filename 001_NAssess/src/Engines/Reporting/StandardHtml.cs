using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using NAssess.Reporting;
using NerdBank.Tools;

namespace NAssess.Engines.Reporting {
	/// <summary>
	/// Renders the pages of a report as HTML, through an XSLT over the report template
	/// and the participants' data.
	/// </summary>
	public class StandardHtml : HtmlReportRenderingEngine {
		private Report report;
		private Uri linkWithinReportUrl;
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

		public override int PagesCount {
			get { throw new NotImplementedException(); }
		}

		public override void ToHtml(int page, XmlWriter writer) {
			throw new NotImplementedException();
		}

		/// <summary>Serves an image embedded in NAssess.</summary>
		[WebDirect]
		public static Stream GetImage(out string contentType, string filename) {
			throw new NotImplementedException();
		}
	}
}
