/*
 * Renders XSL-FO to PDF by writing the input to a temporary file, running the fop command on it
 * and copying its PDF output into the target stream.
 */
using System;
using System.Diagnostics;
using System.IO;
using NAssess.Engines;

/// <summary>Turns XSL-FO into PDF by running Apache FOP (`fop -fo in.fo -pdf out.pdf`).</summary>
public class Fop : IFOtoPdfEngine {
	public Stream PdfStream { get; set; }

	public void Render(Stream foStream) {
		Render(foStream, PdfStream);
	}

	public static void Render(Stream foStream, Stream pdfStream) {
		string fo = Path.GetTempFileName(), pdf = fo + ".pdf";
		try {
			using (FileStream file = File.Create(fo)) foStream.CopyTo(file);
			ProcessStartInfo start = new ProcessStartInfo("fop", "-fo \"" + fo + "\" -pdf \"" + pdf + "\"");
			start.UseShellExecute = false;
			start.RedirectStandardError = true;
			using (Process fop = Process.Start(start)) {
				// Standard error is read fully before waiting, so fop cannot block on a full error
				// pipe; the text it collects becomes the exception message.
				string errors = fop.StandardError.ReadToEnd();
				fop.WaitForExit();
				if (fop.ExitCode != 0) throw new InvalidOperationException("fop failed: " + errors);
			}
			using (FileStream file = File.OpenRead(pdf)) file.CopyTo(pdfStream);
		} finally {
			File.Delete(fo);
			File.Delete(pdf);
		}
	}
}
