/*
 * Tests report production for an assessment over the embedded test codebook and report template.
 * It covers HTML pages, FO and PDF output, participant limits, participants serialized into view
 * state, linked report URLs and template plug-ins. Initialize gives each test a report with two
 * participants, built by CreateReport and AddParticipant. PdfTest and PlugInTest swap in the
 * engine and extension defined at the end.
 */
using System;
using System.IO;
using System.Web.UI;
using System.Xml;
using System.Xml.XPath;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using NAssess.Engines;
using NAssess.Evaluating;
using NAssess.Reporting;
using NAssess.Web;
using NerdBank.Tools;
using GenderType = MetaData.Demographics.GenderType;

namespace TestNAssess.Reporting {
	[TestClass]
	public class ReportTest : TestBase {
		private Report report;

		/// <summary>A report over the test codebook and template, with Ann (happy1 3.5) and Bob (happy1 1.75).</summary>
		[TestInitialize]
		public void Initialize() {
			// Ann's responses 4, 4, 3, 3 average 3.5, and Bob's 2, 1, 2, 2 average 1.75, which are
			// the happy1 values the tests expect.
			report = CreateReport(EmbeddedResources.LoadFileFromAssemblyWithNamespace("/Reporting/report.xml", DefaultNamespace));
			AddParticipant(report, "Ann", GenderType.Female, 4, 4, 3, 3);
			AddParticipant(report, "Bob", GenderType.Male, 2, 1, 2, 2);
		}

		private static Report CreateReport(string template) {
			XmlDocument codebook = new XmlDocument();
			codebook.LoadXml(EmbeddedResources.LoadFileFromAssemblyWithNamespace("/Evaluating/testddi.xml", DefaultNamespace));
			XmlDocument templateXml = new XmlDocument();
			templateXml.LoadXml(template);
			Questionnaire questionnaire = new Questionnaire();
			questionnaire.Codebook = new Ddi(codebook);
			Assessment assessment = new Assessment();
			assessment.Name = "happiness";
			// MaxParticipants 2 lets Initialize add two participants and makes a third fail in
			// TooManyParticipantsTest. The assessment joins the questionnaire before
			// ProduceReport, and AddParticipant starts its evaluations from report.Questionnaire.
			assessment.MaxParticipants = 2;
			assessment.Template = new ReportTemplate(templateXml);
			questionnaire.Assessments.Add(assessment);
			return assessment.ProduceReport();
		}

		private static void AddParticipant(Report report, string name, GenderType gender, params int[] v1to4) {
			Evaluation evaluation = report.Questionnaire.StartEvaluation();
			// Responses are named v1, v2 and so on, in the order given; with fewer values, the
			// later variables stay unset.
			for (int i = 0; i < v1to4.Length; i++)
				evaluation.Responses["v" + (i + 1)] = v1to4[i];
			evaluation.IsCompleted = true;
			report.Participants.Add(name, gender).Evaluations.Attach(evaluation);
		}

		[TestMethod]
		public void HtmlPageTest() {
			// Pages are numbered from 1. This template gives two pages, so page 3 is out of range
			// in PageOutOfRangeTest.
			Assert.AreEqual(2, report.HtmlPageCount);
			string html = report.ToHtml(1);
			// The labels "Often" and "Rarely" are not set here and must come from the codebook or
			// template.
			StringAssert.Contains(html, "<td>Ann</td><td>3.5</td><td>Often</td>");
			StringAssert.Contains(html, "<td>Bob</td><td>1.75</td><td>Rarely</td>");
		}

		[TestMethod]
		public void FOTest() {
			string fo = new StreamReader(report.ToFO()).ReadToEnd();
			StringAssert.Contains(fo, "Ann");
			StringAssert.Contains(fo, "3.5");
			StringAssert.Contains(fo, "Bob");
			StringAssert.Contains(fo, "1.75");
		}

		[TestMethod]
		[ExpectedException(typeof(InvalidOperationException))]
		public void TooFewParticipantsTest() {
			report.Assessment.MinParticipants = 2;
			// The test relies on Deserialize(null) emptying the list, so only the Ann added next
			// remains, one below the minimum of two.
			report.Participants.Deserialize(null);
			AddParticipant(report, "Ann", GenderType.Female, 4);
			report.ToHtml(1);
		}

		[TestMethod]
		[ExpectedException(typeof(InvalidOperationException))]
		public void TooManyParticipantsTest() {
			report.Participants.Add("Cy", GenderType.Male);
		}

		[TestMethod]
		[ExpectedException(typeof(ArgumentOutOfRangeException))]
		public void PageOutOfRangeTest() {
			report.ToHtml(3);
		}

		[TestMethod]
		public void ParticipantsSerializeTest() {
			StringWriter viewState = new StringWriter();
			// LosFormatter is the ViewState serializer, so this round trip is what a postback does
			// to the participants.
			new LosFormatter().Serialize(viewState, report.Participants.Serialize());
			Report restored = report.Assessment.ProduceReport();
			restored.Participants.Deserialize(new LosFormatter().Deserialize(viewState.ToString()));
			Assert.AreEqual(2, restored.Participants.Count);
			Assert.AreEqual("Bob", restored.Participants[1].Name);
			Assert.AreEqual(GenderType.Male, restored.Participants[1].Gender);
			// 1.75 is 7/4, which a float holds exactly, so the restored value can compare equal.
			Assert.AreEqual(1.75f, restored.Participants[1].Evaluations[0].Scales["happy1"]);
		}

		[TestMethod]
		public void LinkedReportUrlReplacedTest() {
			LinkedReportUrlsCollection urls = new ReportArea().LinkedReportUrls;
			// The first URL is added before tracking starts. Only its replacement afterwards must
			// be recorded, for the saved state to rebuild it in a fresh collection.
			urls.Add(new LinkedReportUrl());
			((IStateManager)urls).TrackViewState();
			LinkedReportUrl replacement = new LinkedReportUrl();
			replacement.UrlTemplate = "Other.aspx?page={1}";
			urls[0] = replacement;
			LinkedReportUrlsCollection restored = new ReportArea().LinkedReportUrls;
			((IStateManager)restored).LoadViewState(((IStateManager)urls).SaveViewState());
			Assert.AreEqual(1, restored.Count);
			Assert.AreEqual("Other.aspx?page={1}", restored[0].UrlTemplate);
		}

		[TestMethod]
		public void PlugInTest() {
			report = CreateReport("<nassess:report xmlns:nassess='http://nassess.privodex.edu/report'><nassess:page title='t'>"
				+ "<x:hello xmlns:x='http://nassess.privodex.edu/report/extensions'/></nassess:page></nassess:report>");
			AddParticipant(report, "Ann", GenderType.Female, 4);
			report.HtmlEngine.PlugIn(new HelloPlugIn());
			StringAssert.Contains(report.ToHtml(1), "<b>Hello</b>");
		}

		[TestMethod]
		public void PdfTest() {
			report.PdfEngine = new NAssess.Engines.Reporting.PluggablePdf(new CopyingFOtoPdfEngine());
			// The copying engine's output is the FO text itself, so finding Bob shows that the
			// report data reached the engine.
			StringAssert.Contains(new StreamReader(report.ToPdf()).ReadToEnd(), "Bob");
		}

		private class HelloPlugIn : IReportExtension {
			public bool CanParseTag(string tagName) {
				return tagName == "hello";
			}

			public XPathNodeIterator Parse(XPathNavigator tagToParse) {
				XmlDocument doc = new XmlDocument();
				doc.LoadXml("<b xmlns='http://www.w3.org/1999/xhtml'>Hello</b>");
				// Select("*") on the document's navigator yields its one root element, the XHTML
				// b.
				return doc.CreateNavigator().Select("*");
			}

			public void AttachTo(RenderingEngine stdParser) {
			}
		}

		/// <summary>Stands in for a FO processor: its "PDF" is the FO.</summary>
		private class CopyingFOtoPdfEngine : IFOtoPdfEngine {
			public Stream PdfStream { get; set; }

			public void Render(Stream foStream) {
				foStream.CopyTo(PdfStream);
			}
		}
	}
}
