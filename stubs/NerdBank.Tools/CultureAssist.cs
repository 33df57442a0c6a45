// Stand-in for NerdBank.Tools (not served by any registry): picks the resource that best fits
// the current UI culture, and reads the localized strings of a control's or a type's assembly.
// An instance also serves as an XSLT extension object.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Resources;
using System.Threading;
using System.Web.UI;

namespace NerdBank.Tools {
	public class CultureAssist {
		private readonly ResourceManager resources;

		public CultureAssist(Control control) : this(control.GetType()) {
		}

		/// <summary>Reads the strings of the assembly's root Resources ("AssemblyName.Resources").</summary>
		public CultureAssist(Type type) {
			resources = new ResourceManager(type.Assembly.GetName().Name + ".Resources", type.Assembly);
		}

		public string GetResourceString(string name) {
			return resources.GetString(name, Thread.CurrentThread.CurrentUICulture);
		}

		/// <summary>
		/// The cultures to look for, most relevant first: the current UI culture and its parents,
		/// then the primary culture and its parents, then the invariant culture.
		/// </summary>
		public static CultureInfo[] GetRelevantCultures(CultureInfo primaryCulture) {
			List<CultureInfo> cultures = new List<CultureInfo>();
			AddWithParents(cultures, Thread.CurrentThread.CurrentUICulture);
			if (primaryCulture != null) AddWithParents(cultures, primaryCulture);
			cultures.Add(CultureInfo.InvariantCulture);
			return cultures.ToArray();
		}

		private static void AddWithParents(List<CultureInfo> cultures, CultureInfo culture) {
			for (; !culture.Equals(CultureInfo.InvariantCulture); culture = culture.Parent) {
				if (!cultures.Contains(culture)) cultures.Add(culture);
			}
		}

		/// <summary>The value under the first of <paramref name="cultures"/> that the dictionary holds a value for.</summary>
		public static T GetMostRelevantLocalResource<T>(IDictionary<CultureInfo, T> resources, CultureInfo[] cultures) {
			foreach (CultureInfo culture in cultures) {
				T value;
				if (resources.TryGetValue(culture, out value) && value != null) return value;
			}
			return default(T);
		}

		/// <summary>The first of <paramref name="cultures"/> found among <paramref name="available"/>, or null.</summary>
		public static CultureInfo GetMostRelevantCulture(ICollection<CultureInfo> available, CultureInfo[] cultures) {
			foreach (CultureInfo culture in cultures) {
				if (available.Contains(culture)) return culture;
			}
			return null;
		}
	}
}
