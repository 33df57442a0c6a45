/*
 * Renders an assessment's report template as XSL-FO, passing participant data, the codebook, graph
 * URLs, title, date and seal image as stylesheet parameters. Assigning Report runs InitReport,
 * which computes the title, creates the resolver, and gets the compiled stylesheet from the
 * project cache or compiles it. The engine also subscribes to the report's Changed event, so any
 * later change drops the XSLT arguments and the cached participant data. ToFO needs Report to be
 * set, and follows the same steps as the questionnaire engine: transform into a memory buffer,
 * copy it to the output stream, then call the inline formatter.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.XPath;
using NerdBank.Tools;
using NAssess.Reporting;

namespace NAssess.Engines.Reporting
{
	/// <summary>
	/// This FO rendering engine uses the FO that is read from another RenderingEngine which produces the FO from
	/// the XML report.
	/// The purpose of this class is just to encorporate the FO into the main FO.
	/// </summary>
	public class StandardFO : NAssess.Reporting.FORenderingEngine
	{
		private const string XsltStartPoint = "/Engines/Reporting/xslt.fo/main.xslt";
		private const string XsltCacheName = "Xslt: " + XsltStartPoint;

		/// <summary>
		/// InitReport assigns this before calling InitXslt, which passes it to the stylesheet
		/// loader.
		/// </summary>
		protected XmlResolver CustomResolver;
		protected XslCompiledTransform xslt;
		private Report _report;
		private XmlNode _UserDataXml;

		/// <summary>
		/// These fields are overwritten each time a non-null Report is assigned, so values set
		/// earlier by a caller are lost.
		/// </summary>
		public string ReportTitle, ReportSubTitle;

		#region Constructors

		public StandardFO() {}

		#endregion

		#region Properties

		public override Report Report {
			get { return _report; }
			// The handler is detached from the previous report, so changes to that report no
			// longer reset this engine. Assigning null keeps the old title and stylesheet.
			set
			{
				if (_report != null)
					_report.Changed -= OnReportConfigurationChanged;
				_report = value;
				if (value != null) {
					value.Changed += OnReportConfigurationChanged;
					InitReport();
				}
			}
		}

		/// <summary>
		/// Filled in on first read, and cleared by InitReport and by report changes, so it is
		/// rebuilt for the current report.
		/// </summary>
		public XmlNode UserDataXml {
			get {
				if (_UserDataXml == null)
					_UserDataXml = ReportingTools.GetUserDataXml(Report);
				return _UserDataXml;
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Both values depend on the report's configuration, so they are dropped rather than
		/// patched.
		/// </summary>
		private void OnReportConfigurationChanged(object sender, EventArgs e) {
			XsltArguments = null;
			_UserDataXml = null;
		}

		protected override void InitXsltArguments()
		{
			base.InitXsltArguments();

			InitXsltExtensionObjects();
		}

		protected void InitReport()
		{
			if (Report == null)
				throw new InvalidOperationException(Resources.SetReportFirst);

			_UserDataXml = null;
			// An empty or null Description falls back to Name. For example, Description "" and
			// Name "Pre-test" give the title "Pre-test".
			ReportTitle = Report.Assessment.Description != null && Report.Assessment.Description.Length > 0 ? Report.Assessment.Description : Report.Assessment.Name;
			ReportSubTitle = null;

			CustomResolver = new ProjectXmlResolver("NAssess");

			InitXslt();
		}

		/// <summary>
		/// Runs each time a report is assigned; the project cache avoids compiling again when it
		/// already holds the stylesheet.
		/// </summary>
		protected void InitXslt() {
			xslt = Project.GetFromCacheIfAvailable<XslCompiledTransform>(XsltCacheName);
			if (xslt == null) {
				xslt = new XslCompiledTransform();
				XsltSettings settings = new XsltSettings(true, true);
				using (Stream stylesheetStream = EmbeddedResources.GetFileStreamFromAssembly(XsltStartPoint, "NAssess")) {
					xslt.Load(new XmlTextReader(stylesheetStream), settings, CustomResolver);
				}
				Project.SaveInCacheIfAvailable(XsltCacheName, xslt);
			}
		}

		protected void InitXsltExtensionObjects()
		{
			SetXsltExtensionObject("http://renvano.privodex.edu/exslt/strings", new NerdBank.Tools.Exslt.ExsltStrings());
			SetXsltExtensionObject(CultureNamespace, new CultureAssist(typeof(StandardHtml)));
			SetXsltExtensionObject(ReportingTools.NAssessReportingStandardExtensionsNamespace, new XsltStdExtensions());
			// The Plugins object is exposed under the reporting extensions namespace, so the
			// stylesheet calls its members directly.
			SetXsltExtensionObject(ReportingTools.NAssessReportingExtensionsNamespace, Plugins);
		}

		public void InitXsltParams(bool monochrome)
		{
			string query = "";
			// The trailing '&' lets more query arguments follow. With monochrome set, the bar
			// graph URL is WebDirectUrl +
			// "?NAssess/NAssess.Engines.Reporting.Graphs.BarGraph/Render&monochrome=true&".
			if(monochrome)
				query="monochrome=true&";

			// Without WebDirectUrl no graph parameters are set, and the stylesheet sees its own
			// default values.
			if (WebDirectUrl != null) {
				SetXsltParam("gGraphURL", String.Empty, WebDirectUrl + "?NAssess/NAssess.Engines.Reporting.Graphs.GradientGraph/Render&" + query);
				SetXsltParam("multibarURL", String.Empty, WebDirectUrl + "?NAssess/NAssess.Engines.Reporting.Graphs.MultiBar/Render&" + query);
				SetXsltParam("graphURL", String.Empty, WebDirectUrl + "?NAssess/NAssess.Engines.Reporting.Graphs.BarGraph/Render&" + query);
				SetXsltParam("graphLabelsURL", String.Empty, WebDirectUrl + "?NAssess/NAssess.Engines.Reporting.Graphs.GraphLabels/Render&" + query);
				SetXsltParam("graphLegendURL", String.Empty, WebDirectUrl + "?NAssess/NAssess.Engines.Reporting.Graphs.Legend/Render&" + query);
				SetXsltParam("bullsEyeGraphURL", String.Empty, WebDirectUrl + "?NAssess/NAssess.Engines.Reporting.Graphs.BullsEyeGraph/Render&" + query);
				SetXsltParam("bullsEyeLegendURL", String.Empty, WebDirectUrl + "?NAssess/NAssess.Engines.Reporting.Graphs.BullsEyeLegend/Render&" + query);
				// The check image URL does not use the monochrome query.
				SetXsltParam("checkImageURL", String.Empty, WebDirectUrl + "?NAssess/NAssess.Engines.Reporting.StandardHtml/GetImage&" + "filename=BlueSquare.png");
			}

			if (ReportTitle != null) {
				SetXsltParam("ReportTitle", string.Empty, ReportTitle);
			}
			if (ReportSubTitle != null) {
				SetXsltParam("ReportSubTitle", string.Empty, ReportSubTitle);
			}
			// Formatted with the current culture: full month name, day without a leading zero, and
			// four-digit year.
			SetXsltParam("TodaysDate", string.Empty, System.DateTime.Now.ToString("MMMM d, yyyy"));
			
			if (LogoImageUrl != null) {
				SetXsltParam("SealUrl", string.Empty, new Uri(ImagesWithTextDirectory, LogoImageUrl).AbsoluteUri);
			}
		}

		public override void ToFO(Stream outStream, bool monochrome, InlineFormatter inlineFOFormatter)
		{
			if (Report == null)
				throw new InvalidOperationException(Resources.SetReportFirst);
			if (outStream == null)
				throw new ArgumentNullException("outStream");
			if (!outStream.CanWrite)
				throw new ArgumentException(Resources.StreamUnwritable, "outStream");

			InitXsltParams(monochrome);

			// participants gets the child elements of the participants root, and codebook gets the
			// root element of the codebook document; both are passed as node sets.
			SetXsltParam("participants", String.Empty, UserDataXml.CreateNavigator().Select("/participants/*"));
			SetXsltParam("codebook", String.Empty, Report.Assessment.Questionnaire.Codebook.XPath.CreateNavigator().Select("*"));

			OnRendering(null);
			using (MemoryStream intermediaryFOStream = new MemoryStream(50 * 1024)) {
				// we need an intermediary stream to work with so that the
				// inline formatter can read it after the transformation
				// is done.
				XmlTextWriter writer = new XmlTextWriter(intermediaryFOStream, System.Text.Encoding.Unicode);
				// The input document is the assessment template, not the report data, which
				// reaches the stylesheet only through parameters.
				XmlTextReader templateReader = new XmlTextReader(new StringReader(Report.Assessment.Template.XmlString));
				templateReader.XmlResolver = null;
				// Uses the field that InitXslt set when Report was assigned.
				xslt.Transform(templateReader, XsltArguments, writer);

				// rewind the stream, so that the inline formatter can read it
				// from the beginning.
				writer.Flush();
				intermediaryFOStream.Position = 0;
				intermediaryFOStream.WriteTo(outStream);
				try {
					if (inlineFOFormatter != null) {
						inlineFOFormatter(intermediaryFOStream);
					}
				} catch (Exception ex) {
					throw new FORenderingException("Error during FO formatting callback.", ex);
				} finally {
					OnRendered(null);
				}
			}
		}

		#endregion
	}
}
