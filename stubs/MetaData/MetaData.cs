// Stand-in for the MetaData library (not served by any registry): variable metadata and demographics.
using System.Collections.Generic;

namespace MetaData {
	/// <summary>A variable's name, label and the labels of its categories.</summary>
	public class VarMetaData {
		private readonly Dictionary<int, string> categories = new Dictionary<int, string>();

		public VarMetaData(string name, bool isCalculated) {
			Name = name;
			IsCalculated = isCalculated;
		}

		public string Name { get; private set; }
		public bool IsCalculated { get; private set; }
		public string Label { get; set; }

		public string this[int category] {
			get { return categories.ContainsKey(category) ? categories[category] : null; }
			set { categories[category] = value; }
		}
	}

	public static class Demographics {
		public enum GenderType {
			Unspecified,
			Male,
			Female,
		}

		/// <summary>The one-letter code of a gender: M, F, or a space where it is not given.</summary>
		public static char ConvertGenderTypeToChar(GenderType gender) {
			switch (gender) {
				case GenderType.Male: return 'M';
				case GenderType.Female: return 'F';
				default: return ' ';
			}
		}
	}
}
