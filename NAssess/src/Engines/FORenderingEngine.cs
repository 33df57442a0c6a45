using System;
using System.IO;
using NAssess.Evaluating;
using NerdBank.Tools;

namespace NAssess.Engines {
	/// <summary>
	/// Subclasses implement only the three-argument stream overload; every other ToFO overload ends
	/// up calling it.
	/// </summary>
	public abstract class FORenderingEngine : RenderingEngine {
		public delegate void InlineFormatter(Stream foStream);

		/// <summary>
		/// The code this engine generates has a higher standard than most and therefore
		/// must be more robust than the base <see cref="RenderingException"/> class.
		/// </summary>
		public class FORenderingException : RenderingException {
			public FORenderingException() {}
			public FORenderingException(string msg) : base(msg) {}
			public FORenderingException(string msg, Exception innerException) : base(msg, innerException) {}
		}

		public string LogoImageUrl;

		/// <summary>
		/// Writes a printer-ready report to an output stream.
		/// </summary>
		/// <param name="outStream">The stream to write the final output to.</param>
		/// <param name="monochrome"><c>true</c> to produce output suitable for photocopying and fax.</param>
		/// <param name="inlineFormatter">An optional method that is called after the header
		/// graphics, right before the remainder of the evaluation results are written.
		/// This offers additional formatting within the stream prior to other results.</param>
		public abstract void ToFO(Stream outStream, bool monochrome, InlineFormatter inlineFormatter);

		public override Target RenderTarget {
			get { return Target.FO; }
		}

		/// <summary>
		/// Writes a printer-ready report to an output stream.
		/// </summary>
		/// <param name="outStream">The stream to write the final output to.</param>
		/// <param name="monochrome"><c>true</c> to produce output suitable for photocopying and fax.</param>
		public virtual void ToFO(Stream outStream, bool monochrome) {
			// A null formatter means no extra formatting step, so implementations must accept
			// null.
			this.ToFO(outStream, monochrome, null);
		}

		/// <summary>
		/// Produces a printer-ready (PDF, XPS, XPF, RTF, PCL, etc) report.
		/// </summary>
		/// <param name="monochrome"><c>true</c> to produce output suitable for photocopying and fax.</param>
		/// <param name="inlineFormatter">An optional method that is called after the header
		/// graphics, right before the remainder of the evaluation results are written.
		/// This offers additional formatting within the stream prior to other results.</param>
		/// <returns>A stream containing the FO document.</returns>
		public virtual Stream ToFO(bool monochrome, InlineFormatter inlineFormatter) {
			// This is only an initial capacity of 153,600 bytes (150 × 1024); the stream grows if
			// the document is larger.
			const int ExpectedSize = 150 * 1024;
			MemoryStream outStream = new MemoryStream(ExpectedSize);
			this.ToFO(outStream, monochrome, inlineFormatter);
			// Writing leaves the position at the end; rewinding lets the caller read the document
			// from its first byte instead of getting nothing.
			outStream.Position = 0;
			return outStream;
		}

		/// <summary>
		/// Produces a printer-ready (PDF, XPS, XPF, RTF, PCL, etc) report.
		/// </summary>
		/// <param name="monochrome"><c>true</c> to produce output suitable for photocopying and fax.</param>
		/// <returns>A stream containing the FO document.</returns>
		public virtual Stream ToFO(bool monochrome) {
			// Passes no formatter; the returned stream is already rewound to its start.
			return ToFO(monochrome, null);
		}
	}
}
