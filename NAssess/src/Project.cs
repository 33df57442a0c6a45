/*
 * Holds shared constants, a case-insensitive lookup from file extension to MIME type, and helpers
 * that read and write the ASP.NET cache only when an HttpContext exists. GetEmbeddedXslt builds on
 * those helpers: inside a web request a compiled stylesheet is reused from the cache, while
 * outside one it is recompiled on every call.
 */
using System;
using System.Web;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Xsl;
using NerdBank.Tools;

namespace NAssess {
    /// <summary>
	/// Holds static data common throughout the NAssess project.
	/// </summary>
	static internal class Project {
		internal const string DefaultNamespace = "NAssess";
		internal const bool IsXsltDebuggingEnabled = false;

        private static Dictionary<string, string> fileExtensionsAndMimeTypes;

		static Project() {
			// The capacity of 4 fits the four entries added below, and the comparer makes "GIF"
			// and "gif" the same key.
			fileExtensionsAndMimeTypes = new Dictionary<string, string>(4, new CaseInsensitiveComparer());
			fileExtensionsAndMimeTypes.Add("gif", "image/gif");
			fileExtensionsAndMimeTypes.Add("jpg", "image/jpeg");
			fileExtensionsAndMimeTypes.Add("png", "image/png");
			fileExtensionsAndMimeTypes.Add("js", "text/javascript");
		}

		internal static T GetFromCacheIfAvailable<T>(string key) {
			if (key == null || key.Length == 0) {
				throw new ArgumentNullException("key");
			}
			HttpContext ctx = HttpContext.Current;
			if (ctx == null) {
				// With no current request there is no cache, so callers get default(T) and must
				// build the value themselves.
				return default(T);
			}
			else {
				return (T)ctx.Cache[key];
			}
		}

		internal static void SaveInCacheIfAvailable<T>(string key, T value) {
			if (key == null || key.Length == 0) {
				throw new ArgumentNullException("key");
			}
			HttpContext ctx = HttpContext.Current;
			if (ctx == null) { return; }
			if (value != null) {
				ctx.Cache[key] = value;
			} else {
				// A null value removes any entry under the key instead of storing it.
				ctx.Cache.Remove(key);
			}
		}

		/// <summary>The compiled embedded stylesheet at <paramref name="path"/>, cached where a cache is available.</summary>
		internal static XslCompiledTransform GetEmbeddedXslt(string path) {
			// The "Xslt: " prefix keeps stylesheet entries apart from other cache keys; for
			// example, path "a.xslt" becomes key "Xslt: a.xslt".
			string cacheName = "Xslt: " + path;
			XslCompiledTransform xslt = GetFromCacheIfAvailable<XslCompiledTransform>(cacheName);
			if (xslt == null) {
				xslt = new XslCompiledTransform();
				using (Stream stylesheetStream = EmbeddedResources.GetFileStreamFromAssembly(path, DefaultNamespace)) {
					xslt.Load(new XmlTextReader(stylesheetStream), XsltSettings.Default, new ProjectXmlResolver(DefaultNamespace));
				}
				SaveInCacheIfAvailable(cacheName, xslt);
			}
			return xslt;
		}

		internal static string GetMimeType(string fileName) {
            // For example, "logo.PNG" gives ".PNG", then "PNG", which matches "image/png"; an
            // unlisted extension makes the dictionary indexer throw KeyNotFoundException.
            string ext = System.IO.Path.GetExtension(fileName).TrimStart('.');
			return fileExtensionsAndMimeTypes[ext];
		}

		private class CaseInsensitiveComparer : System.Collections.CaseInsensitiveComparer, IEqualityComparer<string> {
			#region IEqualityComparer<string> Members

			bool IEqualityComparer<string>.Equals(string x, string y) {
				return Compare(x, y) == 0;
			}

			int IEqualityComparer<string>.GetHashCode(string obj) {
				// Lowercasing gives strings that Compare treats as equal the same hash, so
				// dictionary lookups stay consistent with Equals.
				return obj.ToLowerInvariant().GetHashCode();
			}

			#endregion
		}
	}
}
