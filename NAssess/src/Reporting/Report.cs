using System;
using System.Xml;
using System.IO;

using log4net;

using MetaData;
using NAssess.Evaluating;
using NAssess.Engines.Reporting;

namespace NAssess.Reporting {
	//The class that provides reporting capabilities.
	public class Report {
		private Assessment assessment;
		private ReportParticipants participants;
		

		public Questionnaire Questionnaire {
			get {return Assessment.Questionnaire;}
		}

		public Assessment Assessment {
			get {return assessment;}
			protected set {assessment = value;}
		}

		public ReportParticipants Participants {
			get {return participants;}
			protected set {participants = value;}
		}

		protected internal Report(Assessment assessment) {
			Assessment = assessment;
			// The participant list's changes are forwarded as this report's Changed event.
			Participants = new ReportParticipants(this);
			Participants.Changed += new EventHandler(this.Participants_Changed);
		}

		public event EventHandler Changed;

		public int HtmlPageCount {
			get {return HtmlEngine.PagesCount;}
		}

		private HtmlReportRenderingEngine _HtmlEngine;
		public virtual HtmlReportRenderingEngine HtmlEngine {
			get {
				// Lazily creating the default through the setter, not the field, makes sure the
				// new engine also gets its Report back-reference.
				if (_HtmlEngine == null) {
					this.HtmlEngine = new StandardHtml();
                }
				return _HtmlEngine;
			}
			set {
				if (value == null) {
					throw new ArgumentNullException("HtmlEngine");
				}
				_HtmlEngine = value;
				// Binds the engine to this report; an engine assigned to a second report is
				// rebound to that one.
				_HtmlEngine.Report = this;
			}
		}

		private FORenderingEngine _FOEngine;
		public virtual FORenderingEngine FOEngine {
			get {
				if (_FOEngine == null) {
					// Going through the setter here, as in HtmlEngine, sets the engine's Report
					// back-reference.
					this.FOEngine = new StandardFO();
				}
				return _FOEngine;
			}
			set {
				if (value == null) {
					throw new ArgumentNullException("FOEngine");
				}
				_FOEngine = value;
				_FOEngine.Report = this;
			}
		}

		private PdfRenderingEngine pdfEngine;
		/// <summary>
		/// The engine used to convert XSL-FO to PDF output.
		/// </summary>
		public virtual PdfRenderingEngine PdfEngine {
			get {return pdfEngine;}
			set {
				// Unlike the HTML and FO engines, null is accepted here and no default is created;
				// the ToPdf overloads throw until an engine is set.
				pdfEngine = value;
				if (pdfEngine != null) {
					pdfEngine.Report = this;
				}
			}
		}

		/// <summary>
		/// Sets both the HtmlEngine.WebDirectUrl and FO.WebDirectUrl properties.
		/// </summary>
		public void SetWebDirectUrl(Uri value) {
			// Reading the engines creates the defaults if none are set. An engine assigned after
			// this call does not receive the URL from here, so assign engines first.
			this.HtmlEngine.WebDirectUrl = value;
			this.FOEngine.WebDirectUrl = value;
		}

		/// <summary>
		/// Makes preconditional checks about eval/participant count before rendering.
		/// </summary>
		/// <exception cref="InvalidOperationException">Thrown when the number of participants or evaluations ready for rendering in the report violate the Assessment's rules.</exception>
		private void VerifyProperUserAndEvalCount() {
			// The total count is checked before any participant, so a report that is short of
			// participants reports that first. With a minimum of 0 and no participants, the loop
			// never runs and the check passes.
			if (Participants.Count < Assessment.MinParticipants) {
						throw new InvalidOperationException(Assessment.MinParticipants + " participants must be attached before " +
							"this report can be generated.  Only " + Participants.Count + " have been attached.");									
			}
			// Throws on the first participant below the minimum; later ones are not checked.
			foreach (ReportParticipant p in Participants) {
				if (p.Evaluations.Count < Assessment.MinEvalsPerParticipant) {
					throw new InvalidOperationException(
						Assessment.MinEvalsPerParticipant +
						" evaluations per participant must be attached to generate this report.  Participant with name " + p.Name +
						" has only " + p.Evaluations.Count + " attached.");
				}
			}
		}

		/// <summary>
		/// Creates a page of the report rendered in HTML.
		/// </summary>
		/// <param name="page">The one-based page number to generate.</param>
		/// <param name="writer">The Xml writer to write the HTML output to.</param>
		/// <exception cref="ArgumentOutOfRangeException"><i>page</i> is less than 1.</exception>
		/// <exception cref="ArgumentOutOfRangeException"><i>page</i> is greater than <see cref="HtmlPageCount"/>.</exception>
		/// <exception cref="InvalidOperationException">Thrown when the number of participants or evaluations ready for rendering in the report violate the Assessment's rules.</exception>
		public virtual void ToHtml(int page, XmlWriter writer) {
			// Range checks run before the participant checks, so a bad page number is reported
			// even when the counts would also fail. With PagesCount 3, only pages 1 to 3 are
			// accepted.
			if (page < 1) {
				throw new ArgumentOutOfRangeException("page", page, Resources.PositiveValueRequired);
			}
			// PagesCount comes from HtmlEngine, which creates the default engine if none has been
			// set.
			if (page > HtmlEngine.PagesCount) {
				throw new ArgumentOutOfRangeException("page", page, Resources.PageBeyondUpperBound);
			}
			VerifyProperUserAndEvalCount();
			HtmlEngine.ToHtml(page, writer);
		}

		/// <summary>
		/// Returns a page formatted in Html.
		/// </summary>
		/// <param name="page">The one-based page number to generate.</param>
		/// <exception cref="ArgumentOutOfRangeException"><i>page</i> is less than 1.</exception>
		/// <exception cref="ArgumentOutOfRangeException"><i>page</i> is greater than <see cref="HtmlPageCount"/>.</exception>
		/// <exception cref="InvalidOperationException">Thrown when the number of participants or evaluations ready for rendering in the report violate the Assessment's rules.</exception>
		public virtual string ToHtml(int page) {
			// Same order as the XmlWriter overload: page range first, then participant and
			// evaluation counts.
			if (page < 1) {
				throw new ArgumentOutOfRangeException("page", page, Resources.PositiveValueRequired);
			}
			if (page > HtmlEngine.PagesCount) {
				throw new ArgumentOutOfRangeException("page", page, Resources.PageBeyondUpperBound);
			}
			VerifyProperUserAndEvalCount();
			return HtmlEngine.ToHtml(page);
		}

		/// <summary>
		/// Returns the report rendered in formatting objects.
		/// </summary>
		/// <exception cref="InvalidOperationException">Thrown when the number of participants or evaluations ready for rendering in the report violate the Assessment's rules.</exception>
		public Stream ToFO() {
			return this.ToFO(false);
		}
		
		/// <summary>
		/// Returns the report rendered in formatting objects.
		/// </summary>
		/// <param name="monochrome">Whether using black and white colors</param>
		/// <exception cref="InvalidOperationException">Thrown when the number of participants or evaluations ready for rendering in the report violate the Assessment's rules.</exception>
		public Stream ToFO(bool monochrome) {
			VerifyProperUserAndEvalCount();
			return FOEngine.ToFO(monochrome);
		}

		/// <summary>
		/// Writes the report rendered in XML formatting objects to the specified stream.
		/// </summary>
		/// <param name="outStream">The stream to save the xml to.</param>
		/// <exception cref="InvalidOperationException">Thrown when the number of participants or evaluations ready for rendering in the report violate the Assessment's rules.</exception>
		public void ToFO(Stream outStream) {
			this.ToFO(outStream, false);
		}
		
		/// <summary>
		/// Writes the report rendered in XML formatting objects to the specified stream.
		/// </summary>
		/// <param name="outStream">The stream to save the xml to.</param>
		/// <param name="monochrome">Whether using black and white colors</param>
		/// <exception cref="InvalidOperationException">Thrown when the number of participants or evaluations ready for rendering in the report violate the Assessment's rules.</exception>
		public void ToFO(Stream outStream, bool monochrome) {
			VerifyProperUserAndEvalCount();
			FOEngine.ToFO(outStream, monochrome);
		}

		/// <summary>
		/// Returns the report rendered in pdf.
		/// </summary>
		/// <exception cref="InvalidOperationException">Thrown when <see cref="PdfEngine"/> has not been set.</exception>
		public Stream ToPdf() {
			return this.ToPdf(false);
		}
		
		/// <summary>
		/// Returns the report rendered in pdf.
		/// </summary>
		/// <param name="monochrome">Whether using black and white colors</param>
		/// <exception cref="InvalidOperationException">Thrown when <see cref="PdfEngine"/> has not been set.</exception>
		public Stream ToPdf(bool monochrome) {
			if (PdfEngine == null) {
				throw new InvalidOperationException(Resources.PdfEngineMustBeSetFirst);
			}
			return PdfEngine.ToPdf(monochrome);
		}

		/// <summary>
		/// Writes the report rendered in pdf to the specified stream.
		/// </summary>
		/// <param name="outStream">The stream to save the pdf to.</param>
		/// <exception cref="InvalidOperationException">Thrown when <see cref="PdfEngine"/> has not been set.</exception>
		public void ToPdf(Stream outStream) {
			ToPdf(outStream, false);
		}
		
		/// <summary>
		/// Writes the report rendered in pdf to the specified stream.
		/// </summary>
		/// <param name="outStream">The stream to save the pdf to.</param>
		/// <param name="monochrome">Whether using black and white colors</param>
		/// <exception cref="InvalidOperationException">Thrown when <see cref="PdfEngine"/> has not been set.</exception>
		public void ToPdf(Stream outStream, bool monochrome) {
			if (PdfEngine == null) {
				throw new InvalidOperationException(Resources.PdfEngineMustBeSetFirst);
			}
			PdfEngine.ToPdf(outStream, monochrome);
		}

		#region event firers

		protected virtual void OnChanged() {
			if (Changed != null) {
				// EventArgs is passed as null, so handlers must not dereference e.
				Changed(this, null);
			}
		}

		#endregion
		#region delegate implementations

		private void Participants_Changed(object sender, EventArgs e) {
			// Re-raised through OnChanged so subclasses overriding it also see participant
			// changes.
			this.OnChanged();
		}

		#endregion
	}
}
