/*
 * Adds a settable Questionnaire to the PDF rendering base for subclasses to render.
 */
using System.Xml.Xsl;
using System.Xml.XPath;

using NAssess.Engines;
using NAssess.Engines.Questionnaire;

namespace NAssess.Evaluating
{
	public abstract class PdfRenderingEngine : NAssess.Engines.PdfRenderingEngine
	{
		public abstract Questionnaire Questionnaire
		{
			get; set;
		}
	}
}
