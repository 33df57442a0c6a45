using System;
using System.Text.RegularExpressions;
using System.IO;
using System.Resources;
using System.Text;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.XPath;

using NerdBank.Tools;

namespace NAssess.Engines
{
	public abstract class HtmlRenderingEngine : RenderingEngine
	{
		#region HTML-specific XSLT extensions

		private const string HtmlXsltExtensionsNamespace = "http://nassess.privodex.edu/rendering/html";
		/// <summary>
		/// Functions the HTML stylesheets can call through the HTML extension namespace.
		/// </summary>
		public class HtmlXsltExtensionFunctions : RenderingEngine.CommonXsltExtensionsFunctions
		{
			protected readonly ResourceManager Resources;

			public HtmlXsltExtensionFunctions(RenderingEngine engine, ResourceManager resources)
				: base(engine)
			{
				this.Resources = resources;
			}

			/// <summary>Creates a script element referring to the specified JavaScript resource.</summary>
			/// <param name="resourceFile">The name of the resource file containing the script.</param>
			/// <param name="webDirectRequest">If present, indicates that the script should load from a WebDirect method.</param>
			public XPathNodeIterator IncludeClientJavaScript(string resourceFile, string webDirectRequest)
			{
				if(resourceFile == null)
					throw new ArgumentNullException("resourceFile");
				// An empty request counts as none, so the script is inlined.
				if(webDirectRequest != null && webDirectRequest.Length == 0)
					webDirectRequest = null;
				XmlDocument doc = new XmlDocument();
				doc.AppendChild(doc.CreateElement(null, "script", "http://www.w3.org/1999/xhtml"));
				doc.DocumentElement.SetAttribute("language", "JavaScript1.1");
				doc.DocumentElement.SetAttribute("type", "text/javascript");

				// The script is inlined when the engine has no WebDirectUrl or no request was
				// given. Only both together produce a src reference.
				if(this.engine.WebDirectUrl == null || webDirectRequest == null)
				{
					// Without a web direct location to load the script from,
					// load from the embedded resource instead.
					string scriptText = EmbeddedResources.LoadFileFromAssemblyWithNamespace(resourceFile, "NAssess");
					if(this.Resources != null)
						scriptText = HtmlRenderingEngine.LocalizeJavaScript(scriptText, this.Resources);
					// The script goes into a comment node, so the writer leaves characters such as
					// < and & in it unescaped.
					doc.DocumentElement.AppendChild(doc.CreateComment("\r\n" + scriptText));
				}
				else
				{
					doc.DocumentElement.SetAttribute("src", this.engine.WebDirectUrl + webDirectRequest);
					// A single space keeps the element from being written as a self-closing tag.
					doc.DocumentElement.InnerText = " ";
				}
				// Returns the script element alone, as a node-set for the stylesheet.
				return doc.CreateNavigator().Select("*");
			}
		}
		#endregion HTML-specific XSLT extensions

		#region Helper Methods

		/// <summary>
		/// Provides localization for embedded JavaScript by replacing references to the given resources 
		/// in the format $ResourceName$ with their localized counterparts in the JavaScript code.
		/// </summary>
		/// <param name="javascript">The JavaScript code to localize.</param>
		/// <param name="resources">The ResourceManager containing the localized resources.</param>
		public static string LocalizeJavaScript(string javascript, ResourceManager resources)
		{
			if(javascript == null)
				throw new ArgumentNullException("javascript");
			if(resources == null)
				throw new ArgumentNullException("resources");

			// Each $Name$ (word characters only) becomes the resource string for Name. CR-LF pairs
			// in that string become a backslash and n, so a resource "A", CR-LF, "B" yields A\nB
			// inside a JavaScript string literal rather than a real line break.
			return Regex.Replace(javascript, @"\$(\w+)\$", delegate(Match m)
				{
					string localized = resources.GetString(m.Groups[1].Value);
					return localized.Replace("\r\n", "\\n");
				});
		}

		#endregion

		#region Rendering and related properties, fields, and methods

		/// <summary>The number of 'pages' to this HTML document. Even if the document is not paginated, this should
		/// return a value of at least one.</summary>
		public abstract int PagesCount
		{
			get;
		}

		public abstract void ToHtml(int page, XmlWriter writer);

		/// <summary>
		/// Renders into memory and returns the markup as a string. The 5 KB is only a starting
		/// capacity.
		/// </summary>
		public virtual string ToHtml(int page)
		{
			using(MemoryStream tempStream = new MemoryStream(1024 * 5))
			{
				XmlTextWriter writer = new XmlTextWriter(tempStream, Encoding.Unicode);
				this.ToHtml(page, writer);
				// Flushed before rewinding so all buffered output is in the stream when it is read
				// back.
				writer.Flush();
				tempStream.Position = 0;
				StreamReader tempReader = new StreamReader(tempStream);
				return tempReader.ReadToEnd();
			}
		}

		#endregion
		public override Target RenderTarget
		{
			get { return RenderingEngine.Target.Html; }
		}

		protected override void InitXsltArguments()
		{
			base.InitXsltArguments();
			
			// Registered without a ResourceManager, so scripts inlined through this object keep
			// their $Name$ placeholders.
			this.XsltArguments.AddExtensionObject(HtmlXsltExtensionsNamespace, new HtmlXsltExtensionFunctions(this, null));
		}

		/// <summary>An exception regarding the rendering of HTML.</summary>
		public class HtmlRenderingException : RenderingEngine.RenderingException
		{
			/// <summary>Create a new exception containing no message.</summary>
			public HtmlRenderingException()
			:
				base()
			{}

			/// <summary>Create a new exception containign a message.</summary>
			/// <param name="msg">A string message stored within the exception.</param>
			public HtmlRenderingException(string msg)
			:
				base(msg)
			{}
		}
	}
}
