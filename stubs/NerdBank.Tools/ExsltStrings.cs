// Stand-in for NerdBank.Tools.Exslt (not served by any registry): the EXSLT string functions
// that the NAssess stylesheets call, as an XSLT extension object.
using System;
using System.Xml;
using System.Xml.XPath;

namespace NerdBank.Tools.Exslt {
	public class ExsltStrings {
		/// <summary>EXSLT str:tokenize(string): a token element for each white-space separated part.</summary>
		public XPathNodeIterator tokenize(string value) {
			XmlDocument doc = new XmlDocument();
			XmlNode tokens = doc.AppendChild(doc.CreateElement("tokens"));
			foreach (string token in StringUtilities.Tokenize(value))
				tokens.AppendChild(doc.CreateElement("token")).InnerText = token;
			return doc.CreateNavigator().Select("/tokens/token");
		}

		/// <summary>EXSLT str:encode-uri: percent-escapes a string for a URI, reserved characters too where asked.</summary>
		public string encodeUri(string value, bool escapeReserved) {
			return escapeReserved ? Uri.EscapeDataString(value) : Uri.EscapeUriString(value);
		}
	}
}
