// Stand-in for NerdBank.Tools (not served by any registry): resolves the includes and imports
// of an embedded stylesheet to the files embedded beside it.
using System;
using System.Net;
using System.Reflection;
using System.Xml;

namespace NerdBank.Tools {
	public class ProjectXmlResolver : XmlUrlResolver {
		private const string Scheme = "embedded";
		private readonly Assembly assembly;
		private readonly string defaultNamespace;

		/// <summary>Resolves to the files embedded in the assembly of that name, whose default namespace it is.</summary>
		public ProjectXmlResolver(string assemblyName) {
			assembly = Assembly.Load(assemblyName);
			defaultNamespace = assemblyName;
		}

		public override ICredentials Credentials {
			set { }
		}

		/// <summary>A relative URI resolves against the embedded path of the stylesheet, which is "/" at the root.</summary>
		public override Uri ResolveUri(Uri baseUri, string relativeUri) {
			if (baseUri == null || !baseUri.IsAbsoluteUri) baseUri = new Uri(Scheme + ":///");
			return baseUri.Scheme == Scheme ? new Uri(baseUri, relativeUri) : base.ResolveUri(baseUri, relativeUri);
		}

		public override object GetEntity(Uri absoluteUri, string role, Type ofObjectToReturn) {
			if (absoluteUri.Scheme != Scheme) return base.GetEntity(absoluteUri, role, ofObjectToReturn);
			return EmbeddedResources.Open(assembly, absoluteUri.AbsolutePath, defaultNamespace);
		}
	}
}
