/*
 * Produces PDF for a questionnaire: the questionnaire's FO engine generates formatting objects,
 * and the pluggable FO-to-PDF engine given to the constructor turns them into PDF on the caller's
 * stream.
 */
using System;
using System.IO;
using System.Resources;
using System.Xml.Xsl;

namespace NAssess.Engines.Questionnaire
{
	public class PluggablePdf:NAssess.Evaluating.PdfRenderingEngine
	{
		private NAssess.Evaluating.Questionnaire questionnaire;
		private IFOtoPdfEngine foToPdfEngine;

		public PluggablePdf(IFOtoPdfEngine foToPdfEngine)
		{
			if(foToPdfEngine == null)
				throw new ArgumentNullException("foToPdfEngine");
			this.FOtoPdfEngine = foToPdfEngine;
		}

		public override NAssess.Evaluating.Questionnaire Questionnaire
		{
			get
			{
				return this.questionnaire;
			}
			set
			{
				this.questionnaire = value;
			}
		}

		public IFOtoPdfEngine FOtoPdfEngine
		{
			get
			{
				return this.foToPdfEngine;
			}
			private set
			{
				this.foToPdfEngine = value;
			}
		}

		public override void ToPdf(Stream outStream, bool monochrome)
		{
			// The stream must be assigned before ToFO runs, because Render is passed as the
			// callback that consumes the FO output; Questionnaire must be set before this call.
			this.FOtoPdfEngine.PdfStream = outStream;
			this.Questionnaire.FOEngine.ToFO(monochrome, this.FOtoPdfEngine.Render);
		}
	}
}
