/*
 * Declares a tag parser that RenderingEngine can host: CanParseTag picks tags, Parse handles them,
 * AttachTo binds it.
 */
using System.Xml.XPath;

namespace NAssess.Engines
{
	public interface IReportExtension
	{
		XPathNodeIterator Parse(XPathNavigator tagToParse);
		bool CanParseTag(string tagName);
		void AttachTo(RenderingEngine stdParser);
	}
}
