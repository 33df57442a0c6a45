/*
 * Produces PDF by chaining two steps. The report's FO engine generates formatting objects and
 * hands them to an injected FO-to-PDF engine, which writes into the caller's stream. The Report
 * must be assigned before ToPdf is called.
 */
namespace NAssess.Engines.Reporting
{
	using System;
	using System.IO;
	using System.Resources;
	
	using NAssess.Reporting;

	/// <summary>
	/// Summary description for PluggablePdf
	/// </summary>
	public class PluggablePdf : NAssess.Reporting.PdfRenderingEngine
	{
		private NAssess.Reporting.Report _report;
		/// <summary>
		/// The FO-to-PDF engine is required and is fixed for the object's lifetime, because its
		/// setter is private.
		/// </summary>
		public PluggablePdf(IFOtoPdfEngine foToPdfEngine)
		{
			if( foToPdfEngine == null )
				throw new ArgumentNullException( "foToPdfEngine" );
			this.FOtoPdfEngine = foToPdfEngine;
		}

		#region Properties ..............................................................

		// from PdfRenderingEngine
		public override NAssess.Reporting.Report Report
		{
			get { return _report; }
			set { _report = value; }
		}
		

		public IFOtoPdfEngine FOtoPdfEngine
		{
			get { return this.foToPdfEngine; }
			private set { this.foToPdfEngine = value; }
		}
		#endregion
		#region Members	................................................................

		// from PdfRenderingEngine
		public override void ToPdf(Stream outStream, bool monochrome)
		{	
			// The output stream must be set before FO generation starts, because Render is passed
			// as a delegate and runs against whatever stream is set at that point.
			FOtoPdfEngine.PdfStream = outStream;
			// If Report is still null, this line throws a NullReferenceException.
			this.Report.FOEngine.ToFO( monochrome, this.FOtoPdfEngine.Render );
		}
		
		#endregion

		#region Fields ..................................................................

		private IFOtoPdfEngine foToPdfEngine;

		#endregion
	}
}
