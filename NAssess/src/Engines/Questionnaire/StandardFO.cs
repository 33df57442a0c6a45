/*
 * Renders a questionnaire's codebook XML as XSL-FO through a compiled stylesheet read from the
 * assembly's resources. The compiled transform is looked up first in the instance field, then in
 * the project cache, and is compiled and cached only when both are empty. ToFO checks its inputs,
 * sets the logo parameter, and transforms the codebook into an in-memory buffer. It then copies
 * the buffer to the caller's stream and hands the same buffer to the optional inline formatter.
 * InitXsltArguments supplies the consent, introduction and closing texts as XHTML node sets, and
 * registers the extension objects.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.IO;
using System.Text;
using NerdBank.Tools;
using NAssess.Evaluating;

namespace NAssess.Engines.Questionnaire
{
	/// <summary>
	/// A rendering engine that uses XSL:FO documents as a transitional step in generating PDFs.
	/// </summary>
	public class StandardFO : NAssess.Evaluating.FORenderingEngine
	{
		private const string XsltStartPoint = "/Engines/Questionnaire/xslt.fo/main.xslt";
		/// <summary>
		/// The cache key is the prefix plus the stylesheet path, so the reporting engine's
		/// different path gives it a separate cache entry.
		/// </summary>
		private const string XsltCacheName = "Xslt: " + XsltStartPoint;

		private NAssess.Evaluating.Questionnaire questionnaire;
		private XslCompiledTransform xslt;
		private XmlResolver customResolver;

		public StandardFO()
		{

		}

		#region Properties

		public override NAssess.Evaluating.Questionnaire Questionnaire
		{
			get { return questionnaire; }
			set { questionnaire = value; }
		}

		/// <summary>
		/// Compiled without debug support, with the document() function and embedded scripts
		/// enabled, and loaded through CustomResolver so the stylesheet's includes come from the
		/// same resources.
		/// </summary>
		protected XslCompiledTransform Xslt
		{
			get
			{
				if (xslt == null)
				{
					xslt = Project.GetFromCacheIfAvailable<XslCompiledTransform>(XsltCacheName);
					if (xslt == null) {
						xslt = new XslCompiledTransform(false);
						XsltSettings settings = new XsltSettings(true, true);
						// The stream is disposed as soon as Load returns, so Load must have read
						// the whole stylesheet by then.
						using (Stream stylesheetStream = EmbeddedResources.GetFileStreamFromAssembly(XsltStartPoint, "NAssess")) {
							xslt.Load(new XmlTextReader(stylesheetStream), settings, CustomResolver);
						}
						// Later instances then skip the compile step when the project cache is
						// available.
						Project.SaveInCacheIfAvailable(XsltCacheName, xslt);
					}
				}
				return xslt;
			}
		}

		protected XmlResolver CustomResolver
		{
			get {
				if (customResolver == null)
					customResolver = new ProjectXmlResolver("NAssess");
				return customResolver;
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Rendered is raised in the finally block, so it fires even when the formatter callback
		/// throws; a failure in the transform itself happens before that block.
		/// </summary>
		public override void ToFO(Stream outStream, bool monochrome, InlineFormatter inlineFOFormatter)
		{
			if (Questionnaire == null)
				throw new InvalidOperationException(Resources.QuestionnairePropertyRequired);
			if (outStream == null)
				throw new ArgumentNullException("outStream");
			if (!outStream.CanWrite)
				throw new ArgumentException(Resources.StreamUnwritable, "outStream");

			InitXsltParams(monochrome);

			OnRendering(null);
			// The capacity is only a starting size of 50 KB; the buffer grows as the FO output
			// needs.
			using (MemoryStream intermediaryFOStream = new MemoryStream(50 * 1024)) {
				// we need an intermediary stream to work with so that the
				// inline formatter can read it after the transformation
				// is done.
				XmlTextWriter writer = new XmlTextWriter(intermediaryFOStream, Encoding.Unicode);
				XmlTextReader codebookReader = new XmlTextReader(new StringReader(Questionnaire.Codebook.XmlString));
				// With no resolver, DTDs or external entities referenced by the codebook XML are
				// not fetched during parsing.
				codebookReader.XmlResolver = null;
				Xslt.Transform(codebookReader, XsltArguments, writer);

				// rewind the stream, so that the inline formatter can read it
				// from the beginning.
				writer.Flush();
				intermediaryFOStream.Position = 0;
				// WriteTo copies the whole buffer whatever its position, so outStream receives the
				// full FO before the callback runs.
				intermediaryFOStream.WriteTo(outStream);

				// Send FO off to processor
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

		private void InitXsltParams(bool monochrome)
		{
			// The logo URL is resolved against ImagesWithTextDirectory; if LogoImageUrl is already
			// absolute, the Uri constructor returns it unchanged.
			if (LogoImageUrl != null)
				SetXsltParam("logoUrl", string.Empty, new Uri(ImagesWithTextDirectory, LogoImageUrl).AbsoluteUri);
		}

		protected override void InitXsltArguments()
		{
			base.InitXsltArguments();

			XmlDocument consentDoc = new XmlDocument();
			// A null text is concatenated as empty and gives an empty div; markup that isn't
			// well-formed makes LoadXml throw an XmlException.
			consentDoc.LoadXml(WrapHtmlFragment(Questionnaire.Consent));
			SetXsltParam("consent", string.Empty, consentDoc.CreateNavigator());
			XmlDocument introDoc = new XmlDocument();
			introDoc.LoadXml(WrapHtmlFragment(Questionnaire.Introduction));
			SetXsltParam("introduction", string.Empty, introDoc.CreateNavigator());
			XmlDocument closingDoc = new XmlDocument();
			closingDoc.LoadXml(WrapHtmlFragment(Questionnaire.ClosingStatement));
			SetXsltParam("closingStatement", string.Empty, closingDoc.CreateNavigator());
			
			InitXsltExtensionObjects();
		}

		/// <summary>
		/// The wrapper gives each fragment a single root and puts its elements in the XHTML
		/// namespace, so text with several top-level elements still loads.
		/// </summary>
		private static string WrapHtmlFragment(string s)
		{
			return "<div xmlns=\"http://www.w3.org/1999/xhtml\">" + s + "</div>";
		}

		private void InitXsltExtensionObjects()
		{
			SetXsltExtensionObject("http://renvano.privodex.edu/exslt/strings", new NerdBank.Tools.Exslt.ExsltStrings());
			SetXsltExtensionObject(CultureNamespace, new CultureAssist(typeof(StandardFO)));
		}

		#endregion
	}
}
