// Stand-in for NerdBank.Tools (not served by any registry): reads files embedded in the calling assembly.
using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace NerdBank.Tools {
	public static class EmbeddedResources {
		/// <summary>Opens the file embedded at <paramref name="path"/> ("/a/b.c" is the resource "ns.a.b.c") in the calling assembly.</summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Stream GetFileStreamFromAssembly(string path, string defaultNamespace) {
			return Open(Assembly.GetCallingAssembly(), path, defaultNamespace);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string LoadFileFromAssemblyWithNamespace(string path, string defaultNamespace) {
			using (StreamReader reader = new StreamReader(Open(Assembly.GetCallingAssembly(), path, defaultNamespace))) {
				return reader.ReadToEnd();
			}
		}

		internal static Stream Open(Assembly assembly, string path, string defaultNamespace) {
			string name = defaultNamespace + path.Replace('/', '.').Replace('\\', '.');
			Stream stream = assembly.GetManifestResourceStream(name);
			if (stream == null) {
				// Folder names may differ in case from the path that the code names.
				foreach (string candidate in assembly.GetManifestResourceNames()) {
					if (string.Equals(candidate, name, StringComparison.OrdinalIgnoreCase))
						return assembly.GetManifestResourceStream(candidate);
				}
				throw new FileNotFoundException("No embedded resource " + name + " in " + assembly.GetName().Name + ".", path);
			}
			return stream;
		}
	}
}
