// Stand-in for NerdBank.Tools.Exslt (not served by any registry): the EXSLT string functions
// that the NAssess stylesheets call, as an XSLT extension object.
using System;

namespace NerdBank.Tools.Exslt {
	public class ExsltStrings {
		/// <summary>EXSLT str:encode-uri: percent-escapes a string for a URI, reserved characters too where asked.</summary>
		public string encodeUri(string value, bool escapeReserved) {
			return escapeReserved ? Uri.EscapeDataString(value) : Uri.EscapeUriString(value);
		}
	}
}
