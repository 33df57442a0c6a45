// Stand-in for NerdBank.Tools.Exslt (not served by any registry): the EXSLT string functions
// that the NAssess stylesheets call, as an XSLT extension object.
namespace NerdBank.Tools.Exslt {
	public class ExsltStrings {
	}
}
