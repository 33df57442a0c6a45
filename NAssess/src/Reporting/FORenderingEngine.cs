using NAssess.Evaluating;
using NerdBank.Tools;
using NAssess.Engines;

namespace NAssess.Reporting {
	/// <summary>
	/// Shares its short name with the base, so the base is namespace-qualified.
	/// </summary>
	public abstract class FORenderingEngine : Engines.FORenderingEngine {
		/// <summary>
		/// The report that must be rendered.
		/// </summary>
		public abstract Report Report { get; set; }
	}
}
