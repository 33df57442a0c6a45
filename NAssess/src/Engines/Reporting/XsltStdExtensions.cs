/*
 * Holds a static helper that builds a report link from a URL template and appends a named anchor.
 */
namespace NAssess.Engines.Reporting
{
  /// <summary>
  /// Summary description for XsltStdExtensions.
  /// </summary>
  public class XsltStdExtensions
  {
    public XsltStdExtensions()
    {
    }

    public static string GetLinkToReport( string urlTemplate, string assessmentName, int pageNumber, string namedAnchor )
    {
    	// Example: template "view?n={0}&p={1}", "A", 3, "top" gives "view?n=A&p=3#top". A stray
    	// brace in the template makes string.Format throw.
    	return string.Format( urlTemplate + "#{2}", assessmentName, pageNumber, namedAnchor );
    }

  }
}
