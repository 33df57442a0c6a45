// Stand-in for NerdBank.Tools (not served by any registry): string helpers.
using System;

namespace NerdBank.Tools {
	public static class StringUtilities {
		/// <summary>Splits a string on white space, leaving out empty tokens.</summary>
		public static string[] Tokenize(string value) {
			if (value == null) return new string[0];
			return value.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
		}

		/// <summary>Makes an XPath string literal of any string, quotes included.</summary>
		public static string QuoteXPathString(string value) {
			if (value.IndexOf('\'') < 0) return "'" + value + "'";
			if (value.IndexOf('"') < 0) return "\"" + value + "\"";
			return "concat('" + value.Replace("'", "',\"'\",'") + "')";
		}
	}
}
