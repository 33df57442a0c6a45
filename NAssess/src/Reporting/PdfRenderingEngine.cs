/*
 * Adds to the PDF engine base an abstract Report property, which subclasses must implement.
 */
namespace NAssess.Reporting
{
  using System.Resources;
  
  using NAssess.Engines;

  /// <summary>
  /// Summary description for PdfRenderingEngine.
  /// </summary>
  public abstract class PdfRenderingEngine : NAssess.Engines.PdfRenderingEngine
  {
		#region Members	

		public abstract Report Report
		{
			get;
			set;
		}
		

		#endregion
  }
}
