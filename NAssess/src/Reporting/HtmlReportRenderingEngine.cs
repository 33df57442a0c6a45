/*
 * Adds a settable Report to the HTML rendering base so report renderers hold the report they
 * render.
 */
using System.Diagnostics.CodeAnalysis;
using System.Resources;
using System.Xml.Xsl;
using System.Xml.XPath;

using NAssess.Engines;

namespace NAssess.Reporting
{
	public abstract class HtmlReportRenderingEngine : NAssess.Engines.HtmlRenderingEngine
	{
		public abstract Report Report
		{
			get; set;
		}
	}
}
